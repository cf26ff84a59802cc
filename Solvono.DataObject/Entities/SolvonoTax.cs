/*
 * Stores a single decimal Amount under a generated Guid Id.
 */
namespace Solvono.DataObject.Entities
{
    public class SolvonoTax
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Amount { get; set; }
    }
}
