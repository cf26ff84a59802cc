using System.ComponentModel.DataAnnotations.Schema;

namespace Solvono.DataObject.Entities
{
    public class RiderAvailabilityLog
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool IsOnline { get; set; }
        public Rider Rider { get; set; }
        public Guid RiderId { get; set; }
        public DateTime StatusChangedAt { get; set; }
    }
}
