/*
 * Minimal banner item holding Id, Title and the GetObject image string.
 */
namespace Solvono.DataObject.DTOs.Banner
{
    public class DashboardBannersViewModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Image { get; set; }
    }
}
