namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class DashboarRevenue
    {
        public string DaysOfWeeks { get; set; }
        public decimal Progress { get; set; }
    }
}
