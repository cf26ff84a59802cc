/*
 * Minimal kitchen reference holding only its Id and name.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenBasicViewModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
