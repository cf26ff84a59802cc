/*
 * Food update request in which every value-typed field except Id is nullable. A request can
 * therefore leave those fields unset instead of sending zero or false. Strings are null when
 * omitted, and Images are uploaded form files.
 */
using static Solvono.Shared.Enums.GlobalEnums;

using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Food
{
    public class UpdateFoodDto
    {
        public Guid? CategoryId { get; set; }
        public string Description { get; set; }
        public decimal? Discount { get; set; }
        public DiscountType? DiscountType { get; set; }
        public decimal? GstTaxPercentage { get; set; }
        public Guid Id { get; set; }
        public List<IFormFile> Images { get; set; }
        public string Ingredients { get; set; }
        public bool? Is_FreeDelivery { get; set; }
        public bool? Is_OutofStock { get; set; }
        public ItemAvailability? ItemAvailability { get; set; }
        public string Keywords { get; set; }
        public string MenuType { get; set; }
        public string Name { get; set; }
    }
}
