/*
 * Aggregate of one kitchen's details and statistics. It holds the kitchen record, its average
 * rating, negative comments, current and previous total and returning customer figures, and
 * revenue, earnings and order totals for both the current period and the last week.
 */
using Solvono.DataObject.DTOs.Customer;
using System.Dynamic;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchecnDetailsDataById
    {
        public AverageRatingDto averageratingkitchen { get; set; }
        public KitchenViewModel kitchenViewModel { get; set; }
        public decimal LastWeekRevenue { get; set; }
        public decimal LastWeekTotalEarning { get; set; }
        public int LastWeekTotalOrders { get; set; }
        public List<NegetiveCommitsByKitchenId> negetiveCommitsByKitchen { get; set; }
        public CustomerDetailsByKitchenId PreiousReturningCutomers { get; set; }
        public CustomerDetailsByKitchenId PreviousTotalCutomers { get; set; }
        public CustomerDetailsByKitchenId ReturningCutomers { get; set; }
        public decimal Revenue { get; set; }
        /// <summary>
        /// ExpandoObject, so its members are added at runtime and are not fixed by this class.
        /// </summary>
        public ExpandoObject RevenueKitchen { get; set; }
        public CustomerDetailsByKitchenId TotalCutomers { get; set; }
        public decimal TotalEarning { get; set; }
        public int TotalOrders { get; set; }
    }
}
