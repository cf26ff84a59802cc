namespace Solvono.DataObject.DTOs.Customer
{
    public class AverageRatingDto
    {
        public decimal AverageRating { get; set; }
    }
}
