namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerGetByIdViewModel
    {
    }
}
