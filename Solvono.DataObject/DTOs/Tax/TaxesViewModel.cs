/*
 * Lists one tax with id, name, percentage and active flag; CreatedAt is a string, so any date is
 * already turned into text when this is filled.
 */
namespace Solvono.DataObject.DTOs.Tax
{
    public class TaxesViewModel
    {
        public string CreatedAt { get; set; }
        public Guid Id { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public decimal Percentage { get; set; }
    }
}
