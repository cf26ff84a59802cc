/*
 * Holds a kitchen's id and name for promotion listings.
 */
namespace Solvono.DataObject.DTOs.Promotions
{
    public class PromotionKitchenViewModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
