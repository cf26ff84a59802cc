/*
 * New size variant: display name and decimal amount.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class FoodSizeVariantDto
    {
        public decimal Amount { get; set; }
        public string Name { get; set; }
    }
}
