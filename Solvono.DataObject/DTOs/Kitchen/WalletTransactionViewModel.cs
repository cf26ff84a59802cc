/*
 * Describes one wallet transaction with amounts, balance, dates and kitchen details, and gives its
 * type both as an enum and as text.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class WalletTransactionViewModel
    {
        /// <summary>
        /// CreatedAt, CreatedDate, Date and TransactionDate are four separate values, none derived
        /// from another here, so each must be filled on its own.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public decimal BalanceUsed { get; set; }
        public Guid WalletId { get; set; }
        public string PaymentMethod { get; set; }
        public DateTime CreatedDate { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountBalance { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; }
        public Guid Id { get; set; }
        public Guid KitchenId { get; set; }
        public string KitchenName { get; set; }
        public string KitchenProfileImageUrl { get; set; }
        public Guid OrderId { get; set; }
        public GlobalEnums.TransactionStatus Status { get; set; }
        public DateTime TransactionDate { get; set; }
        /// <summary>
        /// TransactionType is text while Type is the enum, and nothing here keeps the two in step.
        /// </summary>
        public string TransactionType { get; set; }
        public GlobalEnums.TransactionType Type { get; set; }
    }
}
