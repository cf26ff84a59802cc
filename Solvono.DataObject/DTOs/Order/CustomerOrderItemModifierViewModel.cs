/*
 * Describes one item modifier by identifier, value, category and category type, all as strings.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class CustomerOrderItemModifierViewModel
    {
        public string CustomerOrderItemModifierIdentifier { get; set; }
        public string Modifier { get; set; }
        public string ModifierCategory { get; set; }
        public string ModifierCategoryType { get; set; }
    }
}
