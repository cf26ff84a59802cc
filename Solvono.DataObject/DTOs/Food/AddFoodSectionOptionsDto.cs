namespace Solvono.DataObject.DTOs.Food
{
    public class AddFoodSectionOptionsDto
    {
        public string foodItemSectionOptionDtos { get; set; }
        public Guid FoodSectionId { get; set; }
    }
}
