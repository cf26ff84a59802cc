namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerMeViewModel
    {
        public string DateOfBirth { get; set; }
        public string FirstName { get; set; }
        public string GenderType { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Mobile { get; set; }
    }
}
