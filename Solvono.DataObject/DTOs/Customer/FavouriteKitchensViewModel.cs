/*
 * Favourite entry: its own Id plus the favourited kitchen id.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class FavouriteKitchensViewModel
    {
        public Guid Id { get; set; }
        public Guid KitchenId { get; set; }
    }
}
