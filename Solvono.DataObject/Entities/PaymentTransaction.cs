/*
 * Records one payment by a user: the amount, invoice and payment intent identifiers, paid and
 * refunded flags, the refund amount and date, and a TransactionType.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class PaymentTransaction
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Amount { get; set; }
        public string InvoiceId { get; set; }
        public bool IsPaid { get; set; }
        public bool IsRefunded { get; set; }
        public Order Order { get; set; }
        /// <summary>
        /// OrderId is nullable, so a transaction can be stored with no order attached.
        /// </summary>
        public Guid? OrderId { get; set; }
        public string PaymentIntentId { get; set; }
        public TransactionType PaymentType { get; set; }
        public decimal RefundAmount { get; set; }
        public DateTime? RefundDate { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime UpdatedAt { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
    }
}
