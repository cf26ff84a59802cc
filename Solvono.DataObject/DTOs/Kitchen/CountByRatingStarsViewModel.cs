/*
 * A count paired with a rating-stars label held as a string.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CountByRatingStarsViewModel
    {
        public int Count { get; set; }
        public string RatingStars { get; set; }
    }
}
