/*
 * Wraps one DealFoodSizeVariantViewModel with its name, amount and image.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CustomerSideDealFoodsViewModel
    {
        public DealFoodSizeVariantViewModel FooditemSizevariants { get; set; }
    }
}
