/*
 * Stored section option: id, title and decimal amount.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class FoodItemSectionOptionViewModel
    {
        public decimal Amount { get; set; }
        public Guid Id { get; set; }
        public string Title { get; set; }
    }
}
