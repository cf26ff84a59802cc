using System.ComponentModel.DataAnnotations.Schema;

namespace Solvono.DataObject.Entities
{
    public class KitchenImage
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedAt { get; set; }
        public Kitchen Kitchen { get; set; }
        public Guid KitchenId { get; set; }
        public string Path { get; set; }
    }
}
