/*
 * Names a saved card by Id and gives its holder name, number and optional expiry.
 */
namespace Solvono.DataObject.DTOs.PaymentMethod
{
    public class UpdatePaymentMethodDto
    {
        public Guid Id { get; set; }
        public string CardHolderName { get; set; }
        public string CardNumber { get; set; }
        public DateTime? ExpiryDate { get; set; }
    }
}
