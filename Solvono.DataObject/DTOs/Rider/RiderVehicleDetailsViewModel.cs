/*
 * Vehicle record for one rider, linked by RiderId, with model, number, area, an image key and the
 * VehicalType enum from GlobalEnums. IsInsuranceCompleted and IsLisenceCompleted are separate
 * flags.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderVehicleDetailsViewModel
    {
        public Guid Id { get; set; }
        public bool IsInsuranceCompleted { get; set; }
        public bool IsLisenceCompleted { get; set; }
        public Guid RiderId { get; set; }
        public string VehicleArea { get; set; }
        public string VehicleImageKey { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleNumber { get; set; }
        public GlobalEnums.VehicalType VehicleType { get; set; }
    }
}
