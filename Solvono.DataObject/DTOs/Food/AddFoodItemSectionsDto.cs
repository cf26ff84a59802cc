namespace Solvono.DataObject.DTOs.Food
{
    public class AddFoodItemSectionsDto
    {
        public Guid FoodItemId { get; set; }
        public string foodItemSectionDtos { get; set; }
    }
}
