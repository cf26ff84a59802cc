/*
 * Whether one section option from a previous order is still available.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class PrevOrderOptionViewModel
    {
        public Guid FoodItemSectionOptionId { get; set; }
        public bool IsOptionAvailable { get; set; }
    }
}
