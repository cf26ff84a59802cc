/*
 * Serves the super-admin kitchen endpoints under superadmin/kitchen. Each action collects its
 * inputs from the query string, JSON body or request-abort token, awaits the IKitchenService
 * method of the same name with those arguments, and returns that ResponseDto unchanged. The
 * class-level AdminsOnlyPolicy covers every action. The controller keeps no state beyond the
 * service reference, so calls need no particular order, and any paging, validation or lookup of
 * the acting user happens inside the service.
 */
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.SuperAdmin.Kitchen
{
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [Route("superadmin/kitchen")]
    [ApiController]
    public class KitchenAdminController : ControllerBase
    {
        /// <summary>
        /// Assigned once from dependency injection, and every action calls through it.
        /// </summary>
        private readonly IKitchenService _kitchenService;

        public KitchenAdminController(IKitchenService kitchenService)
        {
            _kitchenService = kitchenService;
        }

        /// <summary>
        /// PaginationFilter's properties, status, key, search and sorting all bind from the query
        /// string, the three strings by [ApiController] inference for simple types. A call looks
        /// like all?status=Active&amp;search=abc.
        /// </summary>
        [HttpGet("all")]
        public async Task<ResponseDto<Response<List<KitchenDetailDto>>>> GetAllKitchenAsync([FromQuery] PaginationFilter filter, [FromQuery] GlobalEnums.UserStatus status, string key, string search, string sorting, CancellationToken cancellationToken)
        {
            return await _kitchenService.GetAllKitchenAsync(filter, status, key, search, sorting, cancellationToken);
        }

        [HttpGet("pending")]
        public async Task<ResponseDto<int>> GetPendingKitchenCountAsync(CancellationToken cancellationToken)
        {
            return await _kitchenService.GetPendingKitchenCountAsync(cancellationToken);
        }

        /// <summary>
        /// startdate and enddate are optional query values and reach the service as null when left
        /// out. A missing kitchenId binds as Guid.Empty.
        /// </summary>
        [HttpGet("get-kitchen")]
        public async Task<ResponseDto<KitchecnDetailsDataById>> GetKitchenData([FromQuery] Guid kitchenId, DateTime? startdate, DateTime? enddate, CancellationToken cancellationToken)
        {
            return await _kitchenService.GetKitchenData(kitchenId, startdate, enddate, cancellationToken);
        }

        /// <summary>
        /// Approving, rejecting and blocking all use KitchenRequestDto: the kitchen id comes from
        /// the query and the decision details from the JSON body.
        /// </summary>
        [HttpPut("approve-kitchen")]
        public async Task<ResponseDto<string>> ApproveOrRejectKitchenRequestAsync([FromQuery] Guid kitchenId, [FromBody] KitchenRequestDto dto, CancellationToken cancellationToken)
        {
            return await _kitchenService.ApproveOrRejectKitchenRequestAsync(kitchenId, dto, cancellationToken);
        }

        [HttpPut("update-status")]
        public async Task<ResponseDto<UpdateKitchenStatusDto>> UpdateKitchenStatusAsync([FromQuery] Guid kitchenId, [FromQuery] GlobalEnums.UserStatus status, CancellationToken cancellationToken)
        {
            return await _kitchenService.UpdateKitchenStatusAsync(kitchenId, status, cancellationToken);
        }

        [HttpPut("block-kitchen")]
        public async Task<ResponseDto<string>> BlockKitchen([FromQuery] Guid kitchenId, [FromBody] KitchenRequestDto dto, CancellationToken cancellationToken)
        {
            return await _kitchenService.BlockKitchen(kitchenId, dto, cancellationToken);
        }

        [HttpDelete("delete")]
        public async Task<ResponseDto<string>> DeleteKitchenByIdAsync([FromQuery] Guid kitchenId, CancellationToken cancellationToken)
        {
            return await _kitchenService.DeleteKitchenByIdAsync(kitchenId, cancellationToken);
        }

        /// <summary>
        /// GET and PUT share the columns route and differ only by verb. Neither takes a user id, so
        /// the service decides whose column settings are read or written.
        /// </summary>
        [HttpGet("columns")]
        public async Task<ResponseDto<List<GetKitchenColumnDto>>> GetKitchenColumnByUserIdAsync(CancellationToken cancellationToken)
        {
            return await _kitchenService.GetKitchenColumnByUserIdAsync(cancellationToken);
        }

        [HttpPut("columns")]
        public async Task<ResponseDto<List<KitchenColumnDto>>> UpdateKitchenColumnAsync([FromBody] KitchenColumnDto kitchenColumn, CancellationToken cancellationToken)
        {
            return await _kitchenService.UpdateKitchenColumnAsync(kitchenColumn, cancellationToken);
        }

        [HttpGet("ddl")]
        public async Task<ResponseDto<List<KitchenDDLDto>>> GetKitchenDDL(CancellationToken cancellationToken)
        {
            return await _kitchenService.GetKitchenDDL(cancellationToken);
        }

        /// <summary>
        /// The request carries only the amount, so the service decides which wallet is debited.
        /// </summary>
        [HttpPost("wallet-withdraw")]
        public async Task<ResponseDto<string>> WalletWithDrawAsync([FromQuery] decimal amount, CancellationToken cancellationToken)
        {
            return await _kitchenService.WalletWithDrawAsync(amount, cancellationToken);
        }
    }
}
