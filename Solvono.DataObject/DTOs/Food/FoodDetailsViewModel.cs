/*
 * Full food detail for display, joining the food's own fields, its category, kitchen name and
 * location, sections with options, size variants, discount, tax and service fee percentages, and
 * delivery settings. Images are plain strings here, while FoodDto uploads them as files.
 */
using Solvono.Shared.Enums;
using Solvono.DataObject.DTOs.Category;

namespace Solvono.DataObject.DTOs.Food
{
    public class FoodDetailsViewModel
    {
        public decimal ServiceFeePercentage { get; set; }
        public CategoriesViewModel categories { get; set; }
        /// <summary>
        /// Nullable, so a food can carry no charge value at all, which is distinct from zero.
        /// </summary>
        public decimal? Charges { get; set; }
        public GlobalEnums.DeliveryType DeliveryType { get; set; }
        public string Description { get; set; }
        public bool DineIn { get; set; }
        public decimal Discount { get; set; }
        public GlobalEnums.DiscountType discountType { get; set; }
        public List<FoodItemSectionViewModel> foodItemSections { get; set; }
        public List<FoodSizeVariantViewModel> foodSizeVariants { get; set; }
        public decimal GstTaxPercentage { get; set; }
        public Guid Id { get; set; }
        public List<string> Images { get; set; }
        public string Ingredients { get; set; }
        public bool Is_FreeDelivery { get; set; }
        /// <summary>
        /// The out-of-stock flag is kept apart from itemAvailability, which uses its own enum.
        /// </summary>
        public bool Is_OutofStock { get; set; }
        public GlobalEnums.ItemAvailability itemAvailability { get; set; }
        public string Keywords { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenLatLng { get; set; }
        public string KitchenName { get; set; }
        public string menuType { get; set; }
        public string Name { get; set; }
        public GlobalEnums.Status status { get; set; }
    }
}
