/*
 * Keeps a Count against a Term string, with a generated Guid Id.
 */
namespace Solvono.DataObject.Entities
{
    public class TopPicksLogs
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Count { get; set; }
        public string Term { get; set; }
    }
}
