namespace Solvono.DataObject.DTOs.Food
{
    public class FoodItemSectionOptionDto
    {
    }
}
