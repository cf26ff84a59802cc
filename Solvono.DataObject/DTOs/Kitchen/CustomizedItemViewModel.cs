/*
 * One customization group on an order item, linking food item, order item and customize item Ids.
 * Compulsory, MultipleSelect and Variants are all kept as strings.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CustomizedItemViewModel
    {
        public string Compulsory { get; set; }
        public Guid CustomizeItemId { get; set; }
        public Guid FoodItemId { get; set; }
        public Guid Id { get; set; }
        public string MultipleSelect { get; set; }
        public Guid OrderItemId { get; set; }
        public string Title { get; set; }
        public string Variants { get; set; }
    }
}
