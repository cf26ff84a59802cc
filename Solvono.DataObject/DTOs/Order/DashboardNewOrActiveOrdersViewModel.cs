using Solvono.DataObject.DTOs.Kitchen;

namespace Solvono.DataObject.DTOs.Order
{
    public class DashboardNewOrActiveOrdersViewModel
    {
        public Guid Id { get; set; }
        public string items { get; set; }
        public int ItemsCount { get; set; }
        public KitchenViewModel Kitchen { get; set; }
        public string OrderName { get; set; }
        public UserViewModel ShopUser { get; set; }
    }
}
