/*
 * Stores a card saved by a user: card number, holder name, CardType and optional expiry date.
 * PaymentMethodId is a separate string identifier, distinct from the Guid Id.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class PaymentMethod
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string CardNumber { get; set; }
        public CardType CardType { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string PaymentMethodId { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CardHolderName { get; set; }
    }
}
