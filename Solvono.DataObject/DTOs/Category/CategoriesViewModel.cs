/*
 * Category row sent to clients, with a flag for whether the caller created it.
 */
namespace Solvono.DataObject.DTOs.Category
{
    public class CategoriesViewModel
    {
        public bool CreatedByMe { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
    }
}
