/*
 * A labelled metric with current and previous counts as strings and an integer Progress.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class DashboardMetric
    {
        public string CurrentCount { get; set; }
        public string Label { get; set; }
        public string PreviousCount { get; set; }
        public int Progress { get; set; }
    }
}
