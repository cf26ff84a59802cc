namespace Solvono.DataObject.DTOs.Order
{
    public class OrderNotifyViewModel
    {
        public string Customer { get; set; }
        public string Kitchen { get; set; }
        public string Rider { get; set; }
    }
}
