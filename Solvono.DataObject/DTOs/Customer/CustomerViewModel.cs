/*
 * Customer row for listings, with contact details, joining date, OTP verification flag and account
 * status from the shared UserStatus enum. BlockReason is plain text and is present whatever Status
 * holds.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerViewModel
    {
        public string Address { get; set; }
        public string BlockReason { get; set; }
        public string Email { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public DateTime JoiningDate { get; set; }
        public string Name { get; set; }
        public bool OtpVerified { get; set; }
        public string PhoneNumber { get; set; }
        public string SolvonoNum { get; set; }
        public GlobalEnums.UserStatus Status { get; set; }
    }
}
