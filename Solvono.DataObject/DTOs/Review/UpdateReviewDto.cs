/*
 * Identifies a review by Id and carries a new Rating and Comment; Rating is a plain int with no
 * range set here.
 */
namespace Solvono.DataObject.DTOs.Review
{
    public class UpdateReviewDto
    {
        public Guid Id { get; set; }
        public int Rating { get; set; }
        public string Comment { get; set; }
    }
}
