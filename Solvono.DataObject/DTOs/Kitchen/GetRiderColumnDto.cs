namespace Solvono.DataObject.DTOs.Kitchen
{
    public class GetRiderColumnDto
    {
        public string solvonoNum { get; set; }
    }
}
