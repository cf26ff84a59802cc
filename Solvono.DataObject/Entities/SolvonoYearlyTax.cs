namespace Solvono.DataObject.Entities
{
    public class SolvonoYearlyTax
    {
        public Guid Id { get; set; }
        public decimal Amount { get; set; }
    }
}
