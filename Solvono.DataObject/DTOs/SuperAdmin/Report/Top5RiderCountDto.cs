namespace Solvono.DataObject.DTOs.SuperAdmin.Report
{
    public class Top5RiderCountDto
    {
        public double Commission { get; set; }
        public int OrderCount { get; set; }
        public string Percentage { get; set; }
        public double Revenue { get; set; }
        public Guid RiderId { get; set; }
        public string RiderName { get; set; }
    }
}
