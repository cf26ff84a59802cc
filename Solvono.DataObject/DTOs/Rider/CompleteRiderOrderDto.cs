/*
 * Form-bound input that pairs an order Id with an uploaded delivered-image file.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Rider
{
    public class CompleteRiderOrderDto
    {
        public IFormFile DeliveredImage { get; set; }
        public Guid OrderId { get; set; }
    }
}
