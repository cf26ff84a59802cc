/*
 * Carries a tax id and the changes to apply; IsActive and Percentage are nullable, so either may
 * be left unset.
 */
namespace Solvono.DataObject.DTOs.Tax
{
    public class UpdateTaxDto
    {
        public Guid Id { get; set; }
        public bool? IsActive { get; set; }
        public string Name { get; set; }
        public decimal? Percentage { get; set; }
    }
}
