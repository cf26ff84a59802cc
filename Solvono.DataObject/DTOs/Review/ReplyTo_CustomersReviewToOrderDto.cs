/*
 * Has no members, so binding it reads nothing.
 */
namespace Solvono.DataObject.DTOs.Review
{
    public class ReplyTo_CustomersReviewToOrderDto
    {
    }
}
