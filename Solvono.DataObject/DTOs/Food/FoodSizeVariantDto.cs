namespace Solvono.DataObject.DTOs.Food
{
    public class FoodSizeVariantDto
    {
    }
}
