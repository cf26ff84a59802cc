namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerColumnDto
    {
        public string solvonoNum { get; set; }
    }
}
