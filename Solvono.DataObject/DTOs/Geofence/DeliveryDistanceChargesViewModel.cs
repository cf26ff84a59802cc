/*
 * Distance band running from From to To with its Price and an active flag; Date is held as a
 * string.
 */
namespace Solvono.DataObject.DTOs.Geofence
{
    public class DeliveryDistanceChargesViewModel
    {
        public string Date { get; set; }
        public decimal From { get; set; }
        public Guid Id { get; set; }
        public bool IsActive { get; set; }
        public decimal Price { get; set; }
        public decimal To { get; set; }
    }
}
