using System.ComponentModel.DataAnnotations.Schema;

namespace Solvono.DataObject.Entities
{
    public class Keyword
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid KitchenId { get; set; }
        public string Name { get; set; }
    }
}
