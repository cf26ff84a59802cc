/*
 * Name change request with first and last names as separate strings.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class UpdateCustomerNameDto
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
