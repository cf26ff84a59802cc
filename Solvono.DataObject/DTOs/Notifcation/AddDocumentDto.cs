/*
 * Receives one uploaded image file together with a title for it.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Notifcation
{
    public class AddDocumentDto
    {
        public IFormFile Image { get; set; }
        public string Title { get; set; }
    }
}
