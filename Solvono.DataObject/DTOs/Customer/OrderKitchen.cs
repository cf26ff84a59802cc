/*
 * Compact kitchen summary nested in an order: id, name, image and a double distance.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class OrderKitchen
    {
        public double Distance { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
    }
}
