namespace Solvono.DataObject.DTOs.PaymentMethod
{
    public class PaymentMethodDto
    {
        public string CardNumber { get; set; }
        public DateTime? ExpiryDate { get; set; }
    }
}
