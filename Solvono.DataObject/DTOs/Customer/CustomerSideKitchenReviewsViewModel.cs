/*
 * Kitchen review as shown to a customer, merging reviewer details, order reference, rates, reply
 * text and like state. It carries string FoodRate and KitchenRate beside an int Rating, and
 * ReviewDateTime beside CreatedAt.
 */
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
        public Guid Id { get; set; }
        public Guid CustomerId { get; set; }
        public int Rating { get; set; }
        public string Comment { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public int Likes { get; set; }
        /// <summary>
        /// IsLiked and IsLikedByMe are separate flags; nothing in this type links their values.
        /// </summary>
        public bool IsLiked { get; set; }
        public bool IsLikedByMe { get; set; }
        public bool HasReplies { get; set; }
    }
}
