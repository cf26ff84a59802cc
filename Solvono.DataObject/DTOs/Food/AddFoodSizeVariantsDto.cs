namespace Solvono.DataObject.DTOs.Food
{
    public class AddFoodSizeVariantsDto
    {
        public Guid FoodItemId { get; set; }
        public string foodSizeVariantDtos { get; set; }
    }
}
