/*
 * Holds extra contact and location details for a user, keyed only by UserId, with no navigation
 * property back to User.
 */
namespace Solvono.DataObject.Entities
{
    public class UserDetail
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string City { get; set; }
        public string Country { get; set; }
        public string DeviceToken { get; set; }
        public string Image { get; set; }
        public string Phone { get; set; }
        public string State { get; set; }
        public Guid UserId { get; set; }
    }
}
