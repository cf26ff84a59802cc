/*
 * One variant row linked to a customized item by Ids, with a decimal price and a quantity held as
 * a string.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CustomizedVariantViewModel
    {
        public Guid CustItemId { get; set; }
        public Guid CustomizedVariantId { get; set; }
        public Guid Id { get; set; }
        public Guid OrderCustomizedItemId { get; set; }
        public string Qty { get; set; }
        public string VariantName { get; set; }
        public decimal VariantPrice { get; set; }
    }
}
