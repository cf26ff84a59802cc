/*
 * Holds the app's public information: name, about text, licence, terms, store and admin URLs, and
 * a ReturningVisitorsDays count. SolvonoInitialData.SolvonoApp lists matching values, including
 * the Id.
 */
namespace Solvono.DataObject.Entities
{
    public class SolvonoInfo
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string About { get; set; }
        public string AdminBaseURL { get; set; }
        public string AdminURL { get; set; }
        public DateTime CreatedAt { get; set; }
        public string License { get; set; }
        public string Name { get; set; }
        public string PlayStoreURL { get; set; }
        public int ReturningVisitorsDays { get; set; }
        public string TermsConditions { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
