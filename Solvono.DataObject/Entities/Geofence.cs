/*
 * Defines a named area from its Coordinate points and carries its own kitchen, rider and service
 * fee commissions, a status, a user id and the delivery distance charge bands scoped to it.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class Geofence
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public ICollection<Coordinate> Coordinates { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public decimal KitchenCommission { get; set; }
        public string Name { get; set; }
        public decimal RiderCommission { get; set; }
        public decimal ServiceFeeCommission { get; set; }
        public Status Status { get; set; }
        public Guid UserId { get; set; }
        public ICollection<DeliveryDistanceCharge> DeliveryDistanceCharges { get; set; }
    }
}
