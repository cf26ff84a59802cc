namespace Solvono.DataObject.Entities
{
    public class FAQ
    {
        public Guid Id { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
