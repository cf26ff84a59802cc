namespace Solvono.DataObject.DTOs.Category
{
    public class UpdateCategoryDto
    {
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
    }
}
