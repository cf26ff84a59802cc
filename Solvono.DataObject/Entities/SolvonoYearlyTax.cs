namespace Solvono.DataObject.Entities
{
    /// <summary>
    /// Stores a single decimal Amount under a generated Guid Id.
    /// </summary>
    public class SolvonoYearlyTax
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Amount { get; set; }
    }
}
