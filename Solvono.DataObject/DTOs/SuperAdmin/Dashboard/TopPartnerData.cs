/*
 * A kitchen's revenue, held in Renvue, for one DayOfWeek; DashboarRevenue.TopRiders holds a list
 * of these.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class TopPartnerData
    {
        public Guid Id { get; set; }
        public string KitchenName { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        public double Renvue { get; set; }
    }
}
