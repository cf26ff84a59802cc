/*
 * Has no members and serializes as an empty JSON object.
 */
namespace Solvono.DataObject.DTOs.Notifcation
{
    public class NotificationReadDto
    {
    }
}
