using System.ComponentModel.DataAnnotations.Schema;

namespace Solvono.DataObject.Entities
{
    public class SolvonoYearlyTax
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Amount { get; set; }
    }
}
