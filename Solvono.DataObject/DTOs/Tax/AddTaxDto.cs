namespace Solvono.DataObject.DTOs.Tax
{
    public class AddTaxDto
    {
        public string Name { get; set; }
    }
}
