namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerSideKitchenReviewsViewModel
    {
        public string CustomerEmail { get; set; }
        public string CustomerImage { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNote { get; set; }
        public string CustomerNumberString { get; set; }
        public string FoodRate { get; set; }
        public bool IsMyReview { get; set; }
        public string KitchenRate { get; set; }
        public Guid KitchenReviewId { get; set; }
        public string OrderNum { get; set; }
        public DateTime ReviewDateTime { get; set; }
        public string ReviewResplay { get; set; }
    }
}
