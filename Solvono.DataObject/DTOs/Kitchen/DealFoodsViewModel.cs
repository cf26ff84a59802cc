/*
 * Minimal food entry for a deal: Id, name and image.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DealFoodsViewModel
    {
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
    }
}
