/*
 * Holds a tax's name and percentage with an UpdatedAt timestamp kept as a string.
 */
namespace Solvono.DataObject.DTOs.Tax
{
    public class UpdateTaxViewModel
    {
        public string Name { get; set; }
        public decimal Percentage { get; set; }
        public string UpdatedAt { get; set; }
    }
}
