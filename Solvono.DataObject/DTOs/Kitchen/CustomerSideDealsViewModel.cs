namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CustomerSideDealsViewModel
    {
        public string DealFoods { get; set; }
    }
}
