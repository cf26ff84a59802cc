/*
 * One kitchen image as an Id with an image string.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenImagesViewModel
    {
        public Guid Id { get; set; }
        public string Image { get; set; }
    }
}
