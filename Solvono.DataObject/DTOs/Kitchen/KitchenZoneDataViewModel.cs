/*
 * Three decimal commissions: kitchen, rider and service fee.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenZoneDataViewModel
    {
        public decimal KitchenCommission { get; set; }
        public decimal RiderCommission { get; set; }
        public decimal ServiceFeeCommission { get; set; }
    }
}
