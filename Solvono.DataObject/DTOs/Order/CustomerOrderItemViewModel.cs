/*
 * Describes one ordered product with its modifier text, unit price and total.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class CustomerOrderItemViewModel
    {
        public string CustomerOrderItemIdentifier { get; set; }
        public string CustomerOrderItemModifier { get; set; }
        public string Product { get; set; }
        public string ProductType { get; set; }
        /// <summary>
        /// An int while UnitPrice is decimal, so this total holds whole units only.
        /// </summary>
        public int TotalPrice { get; set; }
        public decimal UnitPrice { get; set; }
        public string UnitQuantity { get; set; }
    }
}
