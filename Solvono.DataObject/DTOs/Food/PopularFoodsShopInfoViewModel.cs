/*
 * Shop info nested in a popular food: kitchen name and shop name.
 */
namespace Solvono.DataObject.DTOs.Food
{
    public class PopularFoodsShopInfoViewModel
    {
        public string KitchenName { get; set; }
        public string ShopName { get; set; }
    }
}
