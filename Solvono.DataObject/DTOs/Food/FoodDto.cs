/*
 * New food request: category id, text fields, uploaded image files, and its sections with options
 * and size variants nested in one payload.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Food
{
    public class FoodDto
    {
        public Guid CategoryId { get; set; }
        public string Description { get; set; }
        public List<FoodItemSectionDto> FoodItemSectionDtos { get; set; }
        public List<FoodSizeVariantDto> foodSizeVariantDtos { get; set; }
        public List<IFormFile> Images { get; set; }
        public string Ingredients { get; set; }
        public string Keywords { get; set; }
        public string Name { get; set; }
    }
}
