/*
 * One customer's profile with order counts by outcome; Spending is an ExpandoObject, so its
 * members are added at runtime rather than declared.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerGetByIdViewModel
    {
        public CustomerViewModel Customer { get; set; }
        public System.Dynamic.ExpandoObject Spending { get; set; }
        public int CompletedOrders { get; set; }
        public int PendingOrders { get; set; }
        public int CancelledOrders { get; set; }
    }
}
