namespace Solvono.DataObject.DTOs.Customer
{
    public class GetCustomerColumnDto
    {
        public string solvonoNum { get; set; }
    }
}
