/*
 * Availability of one section from a previous order, with the availability of its options nested.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class PrevOrderSectionViewModel
    {
        public Guid FoodItemSectionId { get; set; }
        public bool IsSectionAvailable { get; set; }
        public List<PrevOrderOptionViewModel> Options { get; set; }
    }
}
