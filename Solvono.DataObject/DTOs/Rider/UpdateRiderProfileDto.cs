/*
 * Form upload for rider profile edits. It combines personal text, an image file, coordinates in
 * one LongitudeLatitude string, a GetType string, and licence and vehicle numbers.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Rider
{
    public class UpdateRiderProfileDto
    {
        public string Address { get; set; }
        public string Biography { get; set; }
        public string GetType { get; set; }
        public IFormFile Image { get; set; }
        public string LicenseNumber { get; set; }
        public string LongitudeLatitude { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleNumber { get; set; }
    }
}
