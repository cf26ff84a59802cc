/*
 * New section option: a title and its decimal price amount.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class FoodItemSectionOptionDto
    {
        public decimal Amount { get; set; }
        public string Title { get; set; }
    }
}
