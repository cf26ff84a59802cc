using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class RiderVehicle
    {
        public Guid Id { get; set; }
        public Guid RiderId { get; set; }
        public VehicalType VehicalType { get; set; }
    }
}
