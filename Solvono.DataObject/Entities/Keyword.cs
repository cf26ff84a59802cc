/*
 * Stores one keyword name for a kitchen, linked by id only.
 */
namespace Solvono.DataObject.Entities
{
    public class Keyword
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid KitchenId { get; set; }
        public string Name { get; set; }
    }
}
