/*
 * Describes one kitchen review; Rating is text here, not a number.
 */
namespace Solvono.DataObject.DTOs.Review
{
    public class KitchenReviewViewModel
    {
        public string Comment { get; set; }
        public Guid Id { get; set; }
        public string Rating { get; set; }
        public DateTime ReviewDate { get; set; }
        public string ReviewerName { get; set; }
    }
}
