/*
 * Declares no members, so it binds nothing from a request.
 */
namespace Solvono.DataObject.DTOs.Review
{
    public class DeleteReplyTo_CustomersReviewToOrderDto
    {
    }
}
