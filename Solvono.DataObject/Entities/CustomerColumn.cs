/*
 * Holds one boolean per named customer field, stored per user id, as a set of on-off column
 * switches.
 */
namespace Solvono.DataObject.Entities
{
    public class CustomerColumn
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Email { get; set; }
        public bool FormattedJoiningDate { get; set; }
        public bool Name { get; set; }
        public bool OtpVerified { get; set; }
        public bool PhoneNumber { get; set; }
        public Guid UserId { get; set; }
        public bool solvonoNumber { get; set; }
    }
}
