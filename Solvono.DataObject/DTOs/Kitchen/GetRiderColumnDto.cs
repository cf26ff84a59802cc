namespace Solvono.DataObject.DTOs.Kitchen
{
    public class GetRiderColumnDto
    {
        public bool Email { get; set; }
        public bool formattedCreatedAt { get; set; }
        public bool Name { get; set; }
        public bool Orders { get; set; }
        public bool PhoneNumber { get; set; }
        public bool Revenue { get; set; }
        public bool solvonoNum { get; set; }
    }
}
