/*
 * Input for creating a deal: name, discount, date range, daily schedule times, flags and the
 * chosen food size variant Ids. Image is an IFormFile, so the deal image arrives as a multipart
 * form upload.
 */
using static Solvono.Shared.Enums.GlobalEnums;

using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class AddDealDto
    {
        public decimal Discount { get; set; }
        /// <summary>
        /// Plain int here, while AllDealsViewModel exposes the same field as the DiscountType enum.
        /// </summary>
        public int DiscountType { get; set; }
        public List<Guid> FoodSizeVariantIds { get; set; }
        public DateTime From { get; set; }
        public IFormFile Image { get; set; }
        public bool IsActive { get; set; }
        public bool IsFreeDelivery { get; set; }
        public int ItemAvailability { get; set; }
        public string Name { get; set; }
        public TimeSpan SheduleFrom { get; set; }
        public TimeSpan SheduleTo { get; set; }
        public DateTime To { get; set; }
    }
}
