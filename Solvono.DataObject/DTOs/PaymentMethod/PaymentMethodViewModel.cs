/*
 * Shows a saved card with its type enum. ExpiryDate is text here, unlike the nullable DateTime in
 * the request DTOs.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.PaymentMethod
{
    public class PaymentMethodViewModel
    {
        public string CardHolderName { get; set; }
        public string CardNumber { get; set; }
        public GlobalEnums.CardType CardType { get; set; }
        public string CVV { get; set; }
        public string ExpiryDate { get; set; }
        public Guid Id { get; set; }
    }
}
