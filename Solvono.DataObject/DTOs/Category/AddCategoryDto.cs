namespace Solvono.DataObject.DTOs.Category
{
    public class AddCategoryDto
    {
        public string Image { get; set; }
        public string Name { get; set; }
    }
}
