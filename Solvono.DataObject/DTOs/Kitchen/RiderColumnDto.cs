namespace Solvono.DataObject.DTOs.Kitchen
{
    public class RiderColumnDto
    {
        public string Email { get; set; }
        public DateTime formattedCreatedAt { get; set; }
        public string Name { get; set; }
        public string Orders { get; set; }
        public string PhoneNumber { get; set; }
        public decimal Revenue { get; set; }
        public string solvonoNum { get; set; }
    }
}
