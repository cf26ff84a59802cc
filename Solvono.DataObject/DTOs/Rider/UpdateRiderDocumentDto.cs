/*
 * Form upload for updating rider documents. It carries Front and Back files, a list of New_Images,
 * PreviousImages as an array of Guids, and text fields for licence, vehicle, insurance and permit
 * details.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Rider
{
    public class UpdateRiderDocumentDto
    {
        public IFormFile Back { get; set; }
        public string FoodHandlersPermit { get; set; }
        public IFormFile Front { get; set; }
        public string InsuranceCard { get; set; }
        public string LicenseNumber { get; set; }
        public List<IFormFile> New_Images { get; set; }
        public Guid[] PreviousImages { get; set; }
        public string SocialSecurityNumber { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleNumber { get; set; }
    }
}
