/*
 * Reports whether a category still has foods, along with its image string.
 */
namespace Solvono.DataObject.DTOs.Category
{
    public class CategoriyFoodsCheckViewModel
    {
        public bool HasFoods { get; set; }
        public string Image { get; set; }
    }
}
