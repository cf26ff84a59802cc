/*
 * Holds an array of Ids under the name FavouriteBucket.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class FavouriteKitchensFoodsViewModel
    {
        public Guid[] FavouriteBucket { get; set; }
    }
}
