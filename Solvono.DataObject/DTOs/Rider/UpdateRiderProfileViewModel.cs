/*
 * Mirrors the text fields of UpdateRiderProfileDto, but Image is a string here, not an uploaded
 * file, and there is no GetType field.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class UpdateRiderProfileViewModel
    {
        public string Address { get; set; }
        public string Biography { get; set; }
        public string Image { get; set; }
        public string LicenseNumber { get; set; }
        public string LongitudeLatitude { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleNumber { get; set; }
    }
}
