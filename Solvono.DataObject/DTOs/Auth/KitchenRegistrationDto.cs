/*
 * Holds registration data in which Image, Kitchen_Images and Other_Documnets arrive as uploaded
 * files through IFormFile. Kitchen_Timings and AlternativeSignUpJson are plain strings whose
 * contents a consumer must parse. No property has validation attributes, so nothing here enforces
 * required fields or matching passwords.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Auth
{
    public class KitchenRegistrationDto
    {
        public string AlternativeSignUpJson { get; set; }
        public string Biography { get; set; }
        public string ConfirmPassword { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public IFormFile Image { get; set; }
        public List<IFormFile> Kitchen_Images { get; set; }
        public string Kitchen_Timings { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Name { get; set; }
        public List<IFormFile> Other_Documnets { get; set; }
        public string OwnerName { get; set; }
        public string Password { get; set; }
        public string TimeZone { get; set; }
    }
}
