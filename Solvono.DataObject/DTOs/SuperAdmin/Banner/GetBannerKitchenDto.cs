/*
 * Minimal kitchen reference with Id and Name, nested in GetBannerDto.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Banner
{
    public class GetBannerKitchenDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
