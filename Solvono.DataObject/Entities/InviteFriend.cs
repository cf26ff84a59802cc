/*
 * Holds an id and a customer id, with no other invite data.
 */
namespace Solvono.DataObject.Entities
{
    public class InviteFriend
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid CustomerId { get; set; }
    }
}
