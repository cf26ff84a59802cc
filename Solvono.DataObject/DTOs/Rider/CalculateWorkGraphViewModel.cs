/*
 * Groups one date with its list of online and offline status-change log entries.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class CalculateWorkGraphViewModel
    {
        public DateTime Date { get; set; }
        public List<LogsCalculateWorkGraphViewModel> Logs { get; set; }
    }
}
