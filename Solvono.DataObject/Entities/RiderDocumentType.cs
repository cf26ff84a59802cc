using System.ComponentModel.DataAnnotations.Schema;

namespace Solvono.DataObject.Entities
{
    public class RiderDocumentType
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; } = Guid.NewGuid();
        public string DisplayName { get; set; }
        public bool? IsOtherType { get; set; }
        public string OthreDocumentName { get; set; }
    }
}
