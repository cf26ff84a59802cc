/*
 * Requests an order status change, optionally with a cooking time, a delivery photo upload and a
 * reason.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Order
{
    public class UpdateOrderStatusDto
    {
        public int? CookingTime { get; set; }
        public IFormFile DeliveredImage { get; set; }
        public Guid Id { get; set; }
        public string reason { get; set; }
        /// <summary>
        /// A plain int, not the OrderStatus enum.
        /// </summary>
        public int status { get; set; }
    }
}
