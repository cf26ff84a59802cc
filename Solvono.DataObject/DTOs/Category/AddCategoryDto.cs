/*
 * Holds a category Name and an uploaded Image file through IFormFile.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Category
{
    public class AddCategoryDto
    {
        public IFormFile Image { get; set; }
        public string Name { get; set; }
    }
}
