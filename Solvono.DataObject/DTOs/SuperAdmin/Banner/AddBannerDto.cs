/*
 * Form upload for creating a banner tied to one kitchen, with an image file, text and a StartDate
 * to EndDate window; nothing here checks the order of the two dates.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.SuperAdmin.Banner
{
    public class AddBannerDto
    {
        public DateTime EndDate { get; set; }
        public DateTime StartDate { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public IFormFile Image { get; set; }
        public Guid KitchenId { get; set; }
    }
}
