namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDeliveryTypeWithServiceFeeViewModel
    {
        public string DeliveryType { get; set; }
        public string FreeDelivery { get; set; }
        public decimal ServiceFeeCommission { get; set; }
    }
}
