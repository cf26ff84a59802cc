/*
 * Category update request; Image is an uploaded form file, not a stored image string.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Category
{
    public class UpdateCategoryDto
    {
        public Guid Id { get; set; }
        public IFormFile Image { get; set; }
        public string Name { get; set; }
    }
}
