/*
 * Banner list item. PublicRepository fills Image with the GetObject result rather than the stored
 * path.
 */
namespace Solvono.DataObject.DTOs.Banner
{
    public class BannerViewModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
