/*
 * Holds a user's decimal balance and active flag, with a UTC creation time stamped at construction
 * and the transactions recorded against the wallet.
 */
namespace Solvono.DataObject.Entities
{
    public class Wallet
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Balance { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public bool IsActive { get; set; }
        public DateTime UpdatedAt { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
        public ICollection<WalletTransaction> WalletTransactions { get; set; }
    }
}
