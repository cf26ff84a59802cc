using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.SuperAdmin.Banner
{
    public class AddBannerDto
    {
        public IFormFile Image { get; set; }
        public Guid KitchenId { get; set; }
    }
}
