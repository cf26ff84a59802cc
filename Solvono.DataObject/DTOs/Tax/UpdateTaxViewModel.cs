namespace Solvono.DataObject.DTOs.Tax
{
    public class UpdateTaxViewModel
    {
        public string Name { get; set; }
        public string Percentage { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
