/*
 * Holds a target token with the title and body of one message.
 */
namespace Solvono.DataObject.DTOs.Notification
{
    public class NotificationRequestDto
    {
        public string Token { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
    }
}
