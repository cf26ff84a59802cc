/*
 * Serves admin-only billing plan management under superadmin/billing, plus a kitchen transaction
 * list and a single-transaction CSV download. Most actions pass straight through to
 * IBillingService and are typed as object, so the JSON is written from whatever runtime type the
 * service returns. DownloadTransaction alone has logic: it checks the service result and turns one
 * transaction into a two-line CSV file.
 */
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Billing;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Text;
namespace Solvono.Presentation.Controllers.SuperAdmin.Billing
{   [Authorize(Policy = "AdminsOnlyPolicy")]
    [ApiController]
    [Route("superadmin/[controller]")]
    public class BillingController : Controller
    {
        private readonly IBillingService _billingService;
        public BillingController(IBillingService billingService)
        {
            _billingService = billingService;
        }

        [HttpPost("add")]
        public async Task<object> AddBillingPlan([FromBody] BillingPlanDto billingPlanDto, CancellationToken cancellationToken)
        {
            return await _billingService.AddBillingPlanAsync(billingPlanDto, cancellationToken);
        }

        [HttpGet("getby/{id}")]
        public async Task<object> GetBillingPlan(Guid id, CancellationToken cancellationToken)
        {
            return await _billingService.GetBillingPlanByIdAsync(id, cancellationToken);
        }

        [HttpGet("all")]
        public async Task<object> GetAllBillingPlansAsync(CancellationToken cancellationToken)
        {
            return await _billingService.GetAllBillingPlansAsync(cancellationToken);
        }

        [HttpGet("all-kitchen-trancations")]
        public async Task<ResponseDto<KitchenTransactionResponseDto>> GetAllKitchenTransactionAsync(CancellationToken cancellationToken = default)
        {
            var result = await _billingService.GetAllKitchenTransactionAsync(cancellationToken);
            return result;
        }

        [HttpPut("update/{id}")]
        public async Task<object> UpdateBillingPlan([FromBody] UpdateBillingPlanDto billingPlanDto, CancellationToken cancellationToken)
        {
            return await _billingService.UpdateBillingPlanAsync(billingPlanDto, cancellationToken);
        }

        [HttpDelete("{id}")]
        public async Task<object> DeleteBillingPlan(Guid id, CancellationToken cancellationToken)
        {
            return await _billingService.DeleteBillingPlanAsync(id, cancellationToken);
        }

     
        [HttpGet("DownloadTransaction/{id}")]
        public async Task<IActionResult> DownloadTransaction(Guid id, CancellationToken cancellationToken)
        {
            var result = await _billingService.DownloadTransactionMethod(id, cancellationToken);

            // Any status other than 200, or a 200 with no data, becomes a 404 carrying the
            // service's message. A service result of 500 with a message is therefore also answered
            // with 404.
            if (result.Status != 200 || result.Data == null)
            {
                return NotFound(result.Message);
            }

            var kitchenTransaction = result.Data;

            var csv = new StringBuilder();
            // The header's column order must match the value order in the data row below, since
            // the file is plain comma-separated text.
            csv.AppendLine("TransactionId,KitchenName,CustomerName,OrderAmount,Tax,Commission,Balance");
            // The TransactionId column holds the id from the route, not a value read from the
            // returned transaction.
            csv.AppendLine($"{id},{kitchenTransaction.KitchenName},{kitchenTransaction.CustomerName},{kitchenTransaction.OrderAmount},{kitchenTransaction.Tax},{kitchenTransaction.Commsion},{kitchenTransaction.Balance}");

            // Encoding.UTF8.GetBytes emits no byte-order mark, so the file starts directly with
            // the header text.
            var bytes = Encoding.UTF8.GetBytes(csv.ToString());
            // Sends the bytes as text/csv with a download name such as Transaction_<id>.csv.
            return File(bytes, "text/csv", $"Transaction_{id}.csv");
        }

    }
}
