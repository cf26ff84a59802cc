/*
 * Describes a vehicle registered to a rider: its VehicalType, model, number, licence number, area
 * and image key, flags for completed insurance and licence, and a status.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class RiderVehicle
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid RiderId { get; set; }
        public VehicalType VehicalType { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleNumber { get; set; }
        public string LicenseNumber { get; set; }
        public string VehicleArea { get; set; }
        public string VehicleImageKey { get; set; }
        public bool IsInsuranceCompleted { get; set; }
        public bool IsLisenceCompleted { get; set; }
        /// <summary>
        /// Status is a bare int rather than an enum, so its allowed values are not defined in this
        /// class.
        /// </summary>
        public int Status { get; set; }
    }
}
