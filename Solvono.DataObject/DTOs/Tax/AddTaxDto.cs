/*
 * Carries the name and decimal percentage for a new tax.
 */
namespace Solvono.DataObject.DTOs.Tax
{
    public class AddTaxDto
    {
        public decimal Percentage { get; set; }
        public string Name { get; set; }
    }
}
