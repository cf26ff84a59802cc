/*
 * Pairs an image reference with its display title.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderDocumentsDetailViewModel
    {
        public string Image { get; set; }
        public string Title { get; set; }
    }
}
