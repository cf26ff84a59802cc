/*
 * A list of CustomerSideDealFoodsViewModel entries, each wrapping one size variant.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CustomerSideDealsViewModel
    {
        public List<CustomerSideDealFoodsViewModel> DealFoods { get; set; }
    }
}
