/*
 * Describes a menu item in one category, with description, ingredients, keywords, images, size
 * variants and option sections, plus pricing fields: a discount read alongside DiscountType and a
 * GstTaxPercentage. Availability is spread over Status, Is_OutofStock and ItemAvailability, and
 * Is_FreeDelivery is a separate flag.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class FoodItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Category Category { get; set; }
        public Guid CategoryId { get; set; }
        public string Description { get; set; }
        public decimal Discount { get; set; }
        public ICollection<FoodItemSection> FoodItemSections { get; set; }
        public ICollection<FoodItem_Image> FoodItem_Images { get; set; }
        public decimal GstTaxPercentage { get; set; }
        public string Ingredients { get; set; }
        public bool Is_OutofStock { get; set; }
        public string Name { get; set; }
        public ICollection<SizeVariant> SizeVariants { get; set; }
        public Status Status { get; set; }
        /// <summary>
        /// UTC construction time; UpdatedAt below reads DateTime.MinValue until set.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; }
        public ICollection<FavouriteFood> FavouriteFoods { get; set; }
        public DiscountType DiscountType { get; set; }
        public bool Is_FreeDelivery { get; set; }
        public ItemAvailability ItemAvailability { get; set; }
        public string Keywords { get; set; }
        public string MenuType { get; set; }
    }
}
