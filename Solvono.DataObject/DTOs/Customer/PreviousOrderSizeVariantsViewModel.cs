namespace Solvono.DataObject.DTOs.Customer
{
    public class PreviousOrderSizeVariantsViewModel
    {
        public Guid FoodItemId { get; set; }
        public Guid KitchenId { get; set; }
        public string Sections { get; set; }
        public Guid SizeVariantId { get; set; }
    }
}
