namespace Solvono.DataObject.Entities
{
    public class RiderDocumentFile
    {
        public Guid Id { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public bool IsPdf { get; set; }
    }
}
