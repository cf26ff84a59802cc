/*
 * Links one user to a Stripe account id string, with the time that link was last updated.
 */
namespace Solvono.DataObject.Entities
{
    public class StripeAccount
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string StripeAccountId { get; set; }
        public DateTime UpdatedAt { get; set; }
        public User User { get; set; }
        public Guid UserId { get; set; }
    }
}
