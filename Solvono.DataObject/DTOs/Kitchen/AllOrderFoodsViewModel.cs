/*
 * One food entry inside a deal, with its size variant Id, the variant amount and an integer GST
 * percentage.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class AllOrderFoodsViewModel
    {
        public int GstTaxPercentage { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public Guid SizeVariantId { get; set; }
        public decimal VariantAmount { get; set; }
    }
}
