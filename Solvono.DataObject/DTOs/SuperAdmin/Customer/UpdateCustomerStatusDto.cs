/*
 * Sets a customer's UserStatus; BlockReason is free text that the type does not require.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.SuperAdmin.Customer
{
    public class UpdateCustomerStatusDto
    {
        public Guid CustomerId { get; set; }
        public GlobalEnums.UserStatus Status { get; set; }
        public string BlockReason { get; set; }
    }
}
