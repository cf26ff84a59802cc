using System.ComponentModel.DataAnnotations.Schema;

namespace Solvono.DataObject.Entities
{
    public class InviteFriend
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid CustomerId { get; set; }
    }
}
