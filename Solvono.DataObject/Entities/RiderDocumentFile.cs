using System.ComponentModel.DataAnnotations.Schema;

namespace Solvono.DataObject.Entities
{
    public class RiderDocumentFile
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Key { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public bool IsPdf { get; set; }
    }
}
