using System.ComponentModel.DataAnnotations.Schema;

namespace Solvono.DataObject.Entities
{
    public class FoodItemSectionOption
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Amount { get; set; }
        public FoodItemSection FoodItemSection { get; set; }
        public Guid FoodItemSectionId { get; set; }
        public string Title { get; set; }
    }
}
