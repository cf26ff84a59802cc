/*
 * A list of kitchen transactions plus one decimal OnlineOrders figure.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Billing
{
    public class KitchenTransactionResponseDto
    {
        public List<KitchenTransactionDto> KitchenTransactions { get; set; }
        public decimal OnlineOrders { get; set; }
    }
}
