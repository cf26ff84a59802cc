namespace Solvono.DataObject.DTOs.Notifcation
{
    public class NotificationViewModel
    {
        public Guid DataId { get; set; }
        public string Deeplink { get; set; }
        public Guid Id { get; set; }
        public bool IsSeen { get; set; }
        public string Message { get; set; }
        public DateTime SentAt { get; set; }
        public string Source { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
    }
}
