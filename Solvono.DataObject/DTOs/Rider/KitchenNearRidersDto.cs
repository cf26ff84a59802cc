/*
 * Parameters for finding up to MaxRiders riders within RadiusInKm of one order, with DemandLevel
 * as free text.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class KitchenNearRidersDto
    {
        public string DemandLevel { get; set; }
        public int MaxRiders { get; set; }
        public Guid OrderId { get; set; }
        public double RadiusInKm { get; set; }
    }
}
