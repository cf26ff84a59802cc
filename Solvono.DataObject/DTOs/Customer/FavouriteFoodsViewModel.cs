/*
 * Favourite entry: its own Id plus the favourited food item id.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class FavouriteFoodsViewModel
    {
        public Guid Id { get; set; }
        public Guid FoodItemId { get; set; }
    }
}
