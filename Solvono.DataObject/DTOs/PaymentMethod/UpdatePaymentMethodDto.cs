namespace Solvono.DataObject.DTOs.PaymentMethod
{
    public class UpdatePaymentMethodDto
    {
        public string CardNumber { get; set; }
        public DateTime? ExpiryDate { get; set; }
    }
}
