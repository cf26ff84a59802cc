/*
 * Summarises one order for a dashboard list with totals, status, customer name, kitchen and shop
 * user.
 */
using Solvono.Shared.Enums;
using Solvono.DataObject.DTOs.Kitchen;

namespace Solvono.DataObject.DTOs.Order
{
    public class DashboardNewOrActiveOrdersViewModel
    {
        public DateTime CreatedAt { get; set; }
        public decimal GrandTotal { get; set; }
        public decimal SubTotal { get; set; }
        public string CustomerName { get; set; }
        public GlobalEnums.OrderStatus OrderStatus { get; set; }
        public string InvoiceNo { get; set; }
        public Guid Id { get; set; }
        /// <summary>
        /// items is text while ItemsCount is a number. Nothing here derives one from the other, so
        /// both must be set.
        /// </summary>
        public string items { get; set; }
        public int ItemsCount { get; set; }
        public KitchenViewModel Kitchen { get; set; }
        public string OrderName { get; set; }
        public UserViewModel ShopUser { get; set; }
    }
}
