/*
 * Has no members and serializes as an empty JSON object.
 */
namespace Solvono.DataObject.DTOs.Review
{
    public class LikeUnlike_CustomerReviewToOrderDto
    {
    }
}
