/*
 * Food card for free-delivery listings, with price, GST percentage, rating and rating count, a
 * favourite flag and the kitchen id. It holds both Id and FoodId, and Coordinates as one location
 * string.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class FreeDeliveryFoodsViewModel
    {
        public string Coordinates { get; set; }
        public string Description { get; set; }
        public Guid FoodId { get; set; }
        public decimal GstTaxPercentage { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public bool IsFavourite { get; set; }
        public Guid KitchenId { get; set; }
        public string MenuType { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int RatedByUsers { get; set; }
        public double Rating { get; set; }
    }
}
