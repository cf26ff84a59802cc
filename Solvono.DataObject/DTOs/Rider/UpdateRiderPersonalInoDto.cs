/*
 * Form upload for personal profile changes with an optional image file. VehicalType is a nullable
 * int, not the enum, so binding accepts null or any integer without checking it against the enum.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Rider
{
    public class UpdateRiderPersonalInoDto
    {
        public string Biography { get; set; }
        public string FirstName { get; set; }
        public IFormFile Image { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public int? VehicalType { get; set; }
    }
}
