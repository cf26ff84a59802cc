namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenNotificationsViewModel
    {
        public DateTime CreatedAt { get; set; }
        public Guid Id { get; set; }
        public string ManagedBy { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }
    }
}
