/*
 * Filters orders by status within a date range whose ends are both optional.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Order
{
    public class DashboardOrdersDto
    {
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Not nullable, so an unset status is the enum value 0.
        /// </summary>
        public OrderStatus OrderStatus { get; set; }
        public DateTime? StartDate { get; set; }
    }
}
