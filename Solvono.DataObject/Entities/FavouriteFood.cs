/*
 * Links one customer to one food item as a favourite, holding both ids and references.
 */
namespace Solvono.DataObject.Entities
{
    public class FavouriteFood
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Customer Customer { get; set; }
        public Guid CustomerId { get; set; }
        public FoodItem FoodItem { get; set; }
        public Guid FoodItemId { get; set; }
    }
}
