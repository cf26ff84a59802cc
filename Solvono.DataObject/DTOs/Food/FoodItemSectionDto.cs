namespace Solvono.DataObject.DTOs.Food
{
    public class FoodItemSectionDto
    {
        public string FoodItemSectionOptionDtos { get; set; }
    }
}
