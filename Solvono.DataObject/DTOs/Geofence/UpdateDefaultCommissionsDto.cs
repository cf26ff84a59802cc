/*
 * Carries one record Id with three decimal commission values: kitchen, rider and service fee.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class UpdateDefaultCommissionsDto
    {
        public Guid Id { get; set; }
        public decimal KitchenCommission { get; set; }
        public decimal RiderCommission { get; set; }
        public decimal ServiceFeeCommission { get; set; }
    }
}
