/*
 * Filters a rider's orders by an optional date range and an optional status.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Order
{
    public class RiderOrdersDto
    {
        public DateTime? EndDate { get; set; }
        public DateTime? StartDate { get; set; }
        public GlobalEnums.OrderStatus? Status { get; set; }
    }
}
