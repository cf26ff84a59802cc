/*
 * A size variant's name, decimal amount and image reference.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class DealFoodSizeVariantViewModel
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public string Image { get; set; }
    }
}
