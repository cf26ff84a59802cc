/*
 * The signed-in customer's profile, holding both the customer Id and the account UserId, the
 * wallet balance and addresses. DefaultAddress is a separate property, so it can repeat an entry
 * of Addresses.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerMeViewModel
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Biography { get; set; }
        public string Image { get; set; }
        public decimal WalletBalance { get; set; }
        public CustomerMeAddressVeiwModel DefaultAddress { get; set; }
        public List<CustomerMeAddressVeiwModel> Addresses { get; set; }
    }
}
