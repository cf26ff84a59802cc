/*
 * Revenue point for one weekday, with a text label for the day and a decimal Progress value.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class DashboarRevenue
    {
        /// <summary>
        /// Starts as an empty list, so it is not null after construction unless something sets it
        /// to null.
        /// </summary>
        public List<TopPartnerData> TopRiders { get; set; } = new List<TopPartnerData>();
        public double Renvue { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        public string DaysOfWeeks { get; set; }
        public decimal Progress { get; set; }
    }
}
