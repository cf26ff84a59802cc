/*
 * A promotion's Id, code name and description.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenPromotionsViewModel
    {
        public string CodeName { get; set; }
        public string Description { get; set; }
        public Guid Id { get; set; }
    }
}
