/*
 * Profile update request; Image is an uploaded form file, while UpdateCustomerProfileViewModel
 * returns it as a string.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class UpdateCustomerProfileDto
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Biography { get; set; }
        public Microsoft.AspNetCore.Http.IFormFile Image { get; set; }
    }
}
