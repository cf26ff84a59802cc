/*
 * Profile update input with names, biography, one profile image upload, newly uploaded gallery
 * files and Ids of earlier images.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenProfileUpdateDto
    {
        public string Biography { get; set; }
        public string FirstName { get; set; }
        public IFormFile Image { get; set; }
        /// <summary>
        /// Timing data arrives as a single JSON string rather than typed timing objects.
        /// </summary>
        public string KitchenTimingTypesJson { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public List<IFormFile> New_Images { get; set; }
        public Guid[] PreviousImages { get; set; }
    }
}
