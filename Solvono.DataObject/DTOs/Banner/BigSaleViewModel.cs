/*
 * Deal list item. PublicRepository sets Image from GetObject and KitchenName from the deal's
 * kitchen.
 */
namespace Solvono.DataObject.DTOs.Banner
{
    public class BigSaleViewModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public decimal Discount { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
    }
}
