/*
 * Popular food card with order count, price, GST percentage, stock and favourite flags, rating,
 * and nested shop info. It carries both Name and FoodName, and both Id and FoodId.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class PopularFoodsViewModel
    {
        public string Coordinates { get; set; }
        public string Description { get; set; }
        public Guid FoodId { get; set; }
        public string FoodMaxQuantity { get; set; }
        public string FoodName { get; set; }
        public string FoodType { get; set; }
        public decimal GstTaxPercentage { get; set; }
        public bool HasStock { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public bool IsFavourite { get; set; }
        public string MenuType { get; set; }
        public string Name { get; set; }
        public int OrderCount { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// RateCounts is a string beside the numeric RatedByUsers and Rating; FoodMaxQuantity above
        /// is also a string.
        /// </summary>
        public string RateCounts { get; set; }
        public int RatedByUsers { get; set; }
        public double Rating { get; set; }
        public PopularFoodsShopInfoViewModel ShopInfo { get; set; }
    }
}
