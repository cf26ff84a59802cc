/*
 * Links a deal to one food size variant by id only, with no reference object for the variant.
 */
namespace Solvono.DataObject.Entities
{
    public class DealFood
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Deal Deal { get; set; }
        public Guid DealId { get; set; }
        public Guid FoodSizeVariantId { get; set; }
    }
}
