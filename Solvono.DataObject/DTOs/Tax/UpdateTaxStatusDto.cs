/*
 * Carries a tax id and the active flag to set on it.
 */
namespace Solvono.DataObject.DTOs.Tax
{
    public class UpdateTaxStatusDto
    {
        public Guid Id { get; set; }
        public bool IsActive { get; set; }
    }
}
