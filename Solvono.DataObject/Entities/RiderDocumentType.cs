namespace Solvono.DataObject.Entities
{
    public class RiderDocumentType
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; }
        public bool? IsOtherType { get; set; }
        public string OthreDocumentName { get; set; }
    }
}
