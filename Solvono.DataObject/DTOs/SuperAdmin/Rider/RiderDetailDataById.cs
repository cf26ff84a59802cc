/*
 * Detail bundle for one rider. It holds current totals for orders, deliveries, cancellations,
 * revenue and earnings, each matched by a LastWeek field for comparison. It also holds an average
 * rating, negative comments, an ExpandoObject revenue series and the nullable RiderViewModel
 * profile.
 */
using Solvono.DataObject.DTOs.Customer;
using System.Dynamic;

namespace Solvono.DataObject.DTOs.SuperAdmin.Rider
{
    public class RiderDetailDataById
    {
        public AverageRatingDto averageratingRider { get; set; }
        public int CancelledOrder { get; set; }
        public int DeliveredOrder { get; set; }
        public int LastWeekCancelledOrder { get; set; }
        public int LastWeekDeliveredOrder { get; set; }
        public decimal LastWeekRevenue { get; set; }
        public decimal LastWeekTotalEarning { get; set; }
        public int LastWeekTotalOrder { get; set; }
        public decimal Revenue { get; set; }
        public ExpandoObject RevenueRider { get; set; }
        public List<RiderNegativeComments> RiderNegativeComments { get; set; }
        public decimal TotalEarning { get; set; }
        public int TotalOrder { get; set; }
        public RiderViewModel? ViewModel { get; set; }
    }
}
