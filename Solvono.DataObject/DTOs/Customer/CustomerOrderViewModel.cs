/*
 * A customer's order with its food lines, kitchen summary, charges and refund details. IsPaid and
 * RatedByUser are independent flags, and TotalFoods is a separate count that nothing in this type
 * ties to the length of FoodItems.
 */
using Solvono.DataObject.DTOs.User;

namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerOrderViewModel
    {
        public string Coordinates { get; set; }
        public DateTime CreatedAt { get; set; }
        public decimal DeliveryCharges { get; set; }
        public List<CustomerOrderFoodItemsViewModel> FoodItems { get; set; }
        public decimal GrandTotal { get; set; }
        public Guid Id { get; set; }
        public string InvoiceNo { get; set; }
        public bool IsDeal { get; set; }
        public bool IsPaid { get; set; }
        public OrderKitchen Kitchen { get; set; }
        public bool RatedByUser { get; set; }
        public KitchenRefunViewModel Refunds { get; set; }
        public decimal ServiceCharges { get; set; }
        public int TotalFoods { get; set; }
    }
}
