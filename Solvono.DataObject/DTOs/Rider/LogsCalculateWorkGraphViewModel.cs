/*
 * One log entry: when the status changed and whether it became online.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class LogsCalculateWorkGraphViewModel
    {
        public DateTime StatusChangedAt { get; set; }
        public bool IsOnline { get; set; }
    }
}
