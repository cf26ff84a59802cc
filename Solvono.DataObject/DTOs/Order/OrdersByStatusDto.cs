/*
 * Filters orders by one status, which is nullable and so may be absent.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Order
{
    public class OrdersByStatusDto
    {
        public OrderStatus? status { get; set; }
    }
}
