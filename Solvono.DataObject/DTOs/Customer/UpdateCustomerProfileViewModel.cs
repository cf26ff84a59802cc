/*
 * Response counterpart of UpdateCustomerProfileDto, with Image as a string instead of a file.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class UpdateCustomerProfileViewModel
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Biography { get; set; }
        public string Image { get; set; }
    }
}
