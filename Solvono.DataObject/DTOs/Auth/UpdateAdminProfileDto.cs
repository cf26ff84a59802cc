/*
 * Holds profile edit data with strings for City, State and Country, where Me uses ints. Two
 * booleans, IsImageUpdate and IsPasswordUpdate, travel with the optional ProfileImage and the
 * OldPassword, NewPassword and ConfirmPassword strings.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Auth
{
    public class UpdateAdminProfileDto
    {
        public string City { get; set; }
        public string ConfirmPassword { get; set; }
        public string Country { get; set; }
        public string Currency { get; set; }
        public string Email { get; set; }
        public bool IsImageUpdate { get; set; }
        public bool IsPasswordUpdate { get; set; }
        public string Name { get; set; }
        public string NewPassword { get; set; }
        public string OldPassword { get; set; }
        public string Phone { get; set; }
        public IFormFile ProfileImage { get; set; }
        public string State { get; set; }
        public string Timezone { get; set; }
    }
}
