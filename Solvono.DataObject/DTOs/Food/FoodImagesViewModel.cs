/*
 * Stored food image with its own id and image string.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class FoodImagesViewModel
    {
        public Guid Id { get; set; }
        public string Image { get; set; }
    }
}
