namespace Solvono.DataObject.Entities
{
    public class CustomerAddress
    {
        public Guid Id { get; set; }
        public Customer Customer { get; set; }
        public Guid CustomerId { get; set; }
        public bool IsDefault { get; set; }
        public string LongitudeLatitude { get; set; }
        public string Address { get; set; }
    }
}
