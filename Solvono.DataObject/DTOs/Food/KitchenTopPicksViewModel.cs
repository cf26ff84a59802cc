/*
 * Top-pick food within a kitchen, with ordered quantity, creation time, price, rating and
 * location. GstTaxPercentage and RatedByUsers are strings here, so numeric use needs parsing.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class KitchenTopPicksViewModel
    {
        public int OrderedQuantity { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Description { get; set; }
        public string GstTaxPercentage { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string Ingredients { get; set; }
        public string LongitudeLatitude { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public string RatedByUsers { get; set; }
        public decimal Rating { get; set; }
    }
}
