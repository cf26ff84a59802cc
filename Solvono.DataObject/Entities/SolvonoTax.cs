namespace Solvono.DataObject.Entities
{
    public class SolvonoTax
    {
        public Guid Id { get; set; }
        public decimal Amount { get; set; }
    }
}
