/*
 * Size variant within the Deal DTOs: id, name and decimal amount.
 */
namespace Solvono.DataObject.DTOs.Deal
{
    public class DealFoodSizeVariantViewModel
    {
        public decimal Amount { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
