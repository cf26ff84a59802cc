using System.Dynamic;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchecnDetailsDataById
    {
        public string averageratingkitchen { get; set; }
        public string kitchenViewModel { get; set; }
        public decimal LastWeekRevenue { get; set; }
        public decimal LastWeekTotalEarning { get; set; }
        public int LastWeekTotalOrders { get; set; }
        public List<NegetiveCommitsByKitchenId> negetiveCommitsByKitchen { get; set; }
        public string PreiousReturningCutomers { get; set; }
        public decimal PreviousTotalCutomers { get; set; }
        public string ReturningCutomers { get; set; }
        public decimal Revenue { get; set; }
        public ExpandoObject RevenueKitchen { get; set; }
        public int TotalCutomers { get; set; }
        public decimal TotalEarning { get; set; }
        public int TotalOrders { get; set; }
    }
}
