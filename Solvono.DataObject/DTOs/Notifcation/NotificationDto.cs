/*
 * Both dates are nullable, so either end of the range may be absent.
 */
namespace Solvono.DataObject.DTOs.Notifcation
{
    public class NotificationDto
    {
        public DateTime? EndDate { get; set; }
        public DateTime? StartDate { get; set; }
    }
}
