namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class DashboardMetric
    {
        public int CurrentCount { get; set; }
        public string Label { get; set; }
        public int PreviousCount { get; set; }
        public int Progress { get; set; }
    }
}
