namespace Solvono.DataObject.DTOs.Review
{
    public class UpdateReviewDto
    {
    }
}
