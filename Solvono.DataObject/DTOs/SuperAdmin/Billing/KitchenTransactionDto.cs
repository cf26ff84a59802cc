/*
 * One kitchen transaction row with invoice number, customer and kitchen names, and decimal order
 * amount, Commsion and balance; Tax is a whole int.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Billing
{
    public class KitchenTransactionDto
    {
        public decimal Balance { get; set; }
        public decimal Commsion { get; set; }
        public string CustomerName { get; set; }
        public Guid Id { get; set; }
        public string InvoiceNo { get; set; }
        public string KitchenName { get; set; }
        public decimal OrderAmount { get; set; }
        public int Tax { get; set; }
    }
}
