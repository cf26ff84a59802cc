/*
 * A kitchen's DeliveryType enum value, a free-delivery flag and its service fee commission.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDeliveryTypeWithServiceFeeViewModel
    {
        public DeliveryType DeliveryType { get; set; }
        public bool FreeDelivery { get; set; }
        public decimal ServiceFeeCommission { get; set; }
    }
}
