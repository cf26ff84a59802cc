namespace Solvono.DataObject.Entities
{
    public class InviteFriend
    {
        public Guid Id { get; set; }
        public Guid CustomerId { get; set; }
    }
}
