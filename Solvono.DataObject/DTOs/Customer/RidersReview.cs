/*
 * Rider identity shown with a review: id, name and image URL.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class RidersReview
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }
    }
}
