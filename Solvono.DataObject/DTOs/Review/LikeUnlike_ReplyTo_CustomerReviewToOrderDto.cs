/*
 * Declares no members; an instance carries no data.
 */
namespace Solvono.DataObject.DTOs.Review
{
    public class LikeUnlike_ReplyTo_CustomerReviewToOrderDto
    {
    }
}
