namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CustomerSideDealFoodsViewModel
    {
        public string FooditemSizevariants { get; set; }
    }
}
