/*
 * Receives a kitchen profile edit. Image and New_Images are uploaded form files, and
 * PreviousImages lists ids of existing images.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class UpdateKitchenDto
    {
        public string Address { get; set; }
        public string Biography { get; set; }
        public string GetType { get; set; }
        public IFormFile Image { get; set; }
        public string LongitudeLatitude { get; set; }
        public string Name { get; set; }
        public List<IFormFile> New_Images { get; set; }
        public string OwnerName { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Defaults to null, since nothing here initialises the array.
        /// </summary>
        public Guid[] PreviousImages { get; set; }
    }
}
