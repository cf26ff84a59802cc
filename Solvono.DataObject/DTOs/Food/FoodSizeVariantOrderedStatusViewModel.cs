/*
 * Stored size variant with a flag telling whether it has been ordered.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class FoodSizeVariantOrderedStatusViewModel
    {
        public decimal Amount { get; set; }
        public bool HasOrdered { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
