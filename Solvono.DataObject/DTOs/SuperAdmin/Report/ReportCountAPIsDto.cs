namespace Solvono.DataObject.DTOs.SuperAdmin.Report
{
    /// <summary>
    /// Integer counts of customers, kitchens and riders for a report.
    /// </summary>
    public class ReportCountAPIsDto
    {
        public int Customers { get; set; }
        public int Kitchens { get; set; }
        public int Riders { get; set; }
    }
}
