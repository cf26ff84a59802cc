/*
 * Location update input: full address, two address lines, postcode and a combined
 * LongitudeLatitude string.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenLocationUpdateDto
    {
        public string Address { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string LongitudeLatitude { get; set; }
        public string PostCode { get; set; }
    }
}
