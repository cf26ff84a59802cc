/*
 * Records one movement on a wallet, optionally tied to an order through the nullable OrderId. It
 * keeps the amount, balance used, currency, description, TransactionStatus, TransactionType,
 * payment method string, an external transaction id and timestamps.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.Entities
{
    public class WalletTransaction
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Amount { get; set; }
        /// <summary>
        /// BalanceUsed is stored separately from Amount, so the portion taken from the wallet can
        /// differ from the transaction total.
        /// </summary>
        public decimal BalanceUsed { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        public Order Order { get; set; }
        public Guid? OrderId { get; set; }
        public TransactionStatus Status { get; set; }
        public string StripeTransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public TransactionType TransactionType { get; set; }
        public DateTime UpdatedAt { get; set; }
        public Wallet Wallet { get; set; }
        public Guid WalletId { get; set; }
        public string PaymentMethod { get; set; }
    }
}
