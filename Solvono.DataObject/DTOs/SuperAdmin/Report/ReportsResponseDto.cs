/*
 * Brings the whole report together. It holds new and blocked counts for customers, kitchens and
 * riders as ReportsCountDto, and two ExpandoObject average-rating blocks whose members are set at
 * runtime. It also holds ranking lists for kitchen and rider complaints, order counts and kitchen
 * meal-preparation time, with their types taken from the namespaces imported above. The lists are
 * not set up at construction, so an unset list is null.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
using System.Dynamic;

namespace Solvono.DataObject.DTOs.SuperAdmin.Report
{
    public class ReportsResponseDto
    {
        public ExpandoObject AverageRatingKitchen { get; set; }
        public ExpandoObject AverageRatingRider { get; set; }
        public ReportsCountDto BlockCustomers { get; set; }
        public ReportsCountDto BlockKitchens { get; set; }
        public ReportsCountDto BlockRiders { get; set; }
        public ReportsCountDto NewCustomers { get; set; }
        public ReportsCountDto NewKitchens { get; set; }
        public ReportsCountDto NewRiders { get; set; }
        public List<Top5KitchenWithComplaintPercentageDto> Top5KitchenComplaints { get; set; }
        public List<Top5KitchenCountDto> Top5KitchenCount { get; set; }
        public List<Top5KitchenWithLowestTimeToPrepareMealCountDto> Top5KitchenWithLowestTimeForMealCount { get; set; }
        public List<Top5RidersWithComplaintPercentageDto> Top5RiderComplaints { get; set; }
        public List<Top5RiderCountDto> Top5RiderCount { get; set; }
    }
}
