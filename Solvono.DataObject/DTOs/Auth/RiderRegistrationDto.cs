/*
 * Holds registration data with four file slots: Image, Front and Back as single IFormFile uploads,
 * and NewDocuments as a list. VehicalType is a bare int, and AlternativeSignUpJson is text that a
 * consumer must parse.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Auth
{
    public class RiderRegistrationDto
    {
        public string AlternativeSignUpJson { get; set; }
        public IFormFile Back { get; set; }
        public string Biography { get; set; }
        public string ConfirmPassword { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public IFormFile Front { get; set; }
        public IFormFile Image { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Name { get; set; }
        public List<IFormFile> NewDocuments { get; set; }
        public string Password { get; set; }
        public string TimeZone { get; set; }
        public int VehicalType { get; set; }
    }
}
