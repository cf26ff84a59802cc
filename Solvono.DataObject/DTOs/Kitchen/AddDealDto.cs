using static Solvono.Shared.Enums.GlobalEnums;

using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class AddDealDto
    {
        public int DiscountType { get; set; }
        public List<Guid> FoodSizeVariantIds { get; set; }
        public DateTime From { get; set; }
        public IFormFile Image { get; set; }
        public int ItemAvailability { get; set; }
        public string Name { get; set; }
        public DateTime To { get; set; }
    }
}
