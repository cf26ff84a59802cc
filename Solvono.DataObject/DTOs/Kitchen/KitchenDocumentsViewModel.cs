/*
 * One kitchen document as an Id with its image reference.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDocumentsViewModel
    {
        public Guid Id { get; set; }
        public string Image { get; set; }
    }
}
