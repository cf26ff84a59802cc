/*
 * Describes one reply to a review with author name and image, a like count, and flags for whether
 * the viewer liked or wrote it.
 */
namespace Solvono.DataObject.DTOs.Review
{
    public class ReviewRepliesViewModel
    {
        public string Comment { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public bool IsLiked { get; set; }
        public bool IsLikedByMe { get; set; }
        public int Likes { get; set; }
        public string Name { get; set; }
        public bool ReplyByMe { get; set; }
    }
}
