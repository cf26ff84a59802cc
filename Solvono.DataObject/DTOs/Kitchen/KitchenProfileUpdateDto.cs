namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenProfileUpdateDto
    {
        public string Biography { get; set; }
        public string FirstName { get; set; }
        public string Image { get; set; }
        public string KitchenTimingTypesJson { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public string New_Images { get; set; }
        public string PreviousImages { get; set; }
    }
}
