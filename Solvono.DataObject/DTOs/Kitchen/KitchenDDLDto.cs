/*
 * Holds only a kitchen's Name and Id.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDDLDto
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
    }
}
