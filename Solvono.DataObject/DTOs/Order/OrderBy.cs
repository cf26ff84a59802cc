/*
 * Identifies who placed an order by id, name and phone.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class OrderBy
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
    }
}
