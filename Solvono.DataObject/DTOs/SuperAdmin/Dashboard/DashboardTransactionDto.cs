/*
 * Display row for a transaction, with amount and date as preformatted strings; Status is a bool,
 * not an enum.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class DashboardTransactionDto
    {
        public string Amount { get; set; }
        public string Customer { get; set; }
        public string Date { get; set; }
        public Guid Id { get; set; }
        public string Kitchen { get; set; }
        public string OrderNo { get; set; }
        public string ReceiptNo { get; set; }
        public bool Status { get; set; }
    }
}
