namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    /// <summary>
    /// Total and returning visitor figures, each as a DashboardMetric.
    /// </summary>
    public class VisitorResponseData
    {
        public DashboardMetric ReturningVisitors { get; set; }
        public DashboardMetric TotalVisitors { get; set; }
    }
}
