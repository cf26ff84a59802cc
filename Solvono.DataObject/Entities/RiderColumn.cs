/*
 * Stores, for each user, which rider table columns are switched on, one bool per column;
 * SolvonoInitialData.RiderColumnSuberAdmin lists the values for the super admin.
 */
namespace Solvono.DataObject.Entities
{
    public class RiderColumn
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Email { get; set; }
        public bool Name { get; set; }
        public bool Orders { get; set; }
        public bool Revenue { get; set; }
        public Guid UserId { get; set; }
        public bool formattedCreatedAt { get; set; }
        public bool solvonoNumber { get; set; }
        public bool PhoneNumber { get; set; }
    }
}
