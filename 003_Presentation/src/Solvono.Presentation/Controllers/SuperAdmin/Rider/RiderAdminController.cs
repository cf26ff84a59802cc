/*
 * Gives admins HTTP access to rider management through the rider service: paged listing by status,
 * a pending-rider count, a detail view over an optional date range, status changes, approval,
 * verification, blocking, per-user column settings and deletion. Every action forwards its bound
 * arguments unchanged and returns the service's ResponseDto, so validation and persistence happen
 * in the service. Rider ids arrive in the query string rather than the route, and the bodies for
 * approve, verify and block carry the decision details.
 */
using Solvono.Business.Abstract;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solvono.Presentation.Controllers.SuperAdmin.Rider
{
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [Route("superadmin/rider")]
    [ApiController]
    public class RiderAdminController : ControllerBase
    {
        private IRiderService _riderSerivce;

        public RiderAdminController(IRiderService riderService)
        {
            _riderSerivce = riderService;
        }

        
        /// <summary>
        /// Status binds from the query by enum name or numeric value. Key, search and sorting are
        /// forwarded as raw strings for the service to interpret.
        /// </summary>
        [HttpGet("all")]
        public async Task<ResponseDto<Shared.Models.Pagination.Response<List<RiderViewModel>>>> GetAllRidersAsync([FromQuery]
                                        PaginationFilter filter, [FromQuery] GlobalEnums.UserStatus status ,string key, string search, string sorting, CancellationToken cancellationToken)
        {
            return await _riderSerivce.GetAllRidersAsync(filter, status, key, search, sorting,cancellationToken);
        }

        [HttpGet("pending")]
        public async Task<ResponseDto<int>> GetPendingRiderCountAsync(CancellationToken cancellationToken)
        {
            return await _riderSerivce.GetPendingRiderCountAsync(cancellationToken);
        }

        /// <summary>
        /// Both dates are optional and stay null when left out of the query. The service decides
        /// what range applies in that case.
        /// </summary>
        [HttpGet("get-rider")]
        public async Task<ResponseDto<RiderDetailDataById>> GetRiderData([FromQuery] Guid riderId, DateTime? startdate, DateTime? enddate, CancellationToken cancellationToken)
        {
            return await _riderSerivce.GetRiderData(riderId, startdate, enddate, cancellationToken);
        }

        [HttpPut("update-status")]
        public async Task<ResponseDto<UpdateRiderStatusDto>> UpdateRiderStatus([FromQuery] Guid riderId , [FromQuery] GlobalEnums.UserStatus status, CancellationToken cancellationToken)
        {
            return await _riderSerivce.UpdateRiderStatusAsync(riderId, status, cancellationToken);
        }

        /// <summary>
        /// Approval and rejection share one endpoint. The decision travels in the RiderRequestDto
        /// body, and the rider is named by the riderId query value.
        /// </summary>
        [HttpPut("approve-rider")]
        public async Task<ResponseDto<string>> ApproveOrRejectRiderRequestAsync([FromQuery] Guid riderId, [FromBody] RiderRequestDto dto, CancellationToken cancellationToken)
        {
            return await _riderSerivce.ApproveOrRejectRiderRequestAsync(riderId, dto, cancellationToken);
        }

        /// <summary>
        /// Takes its body as a KitchenRequestDto from the kitchen DTO namespace, together with the
        /// RiderId query value.
        /// </summary>
        [HttpPut("Verified-Rider")]
        public async Task<ResponseDto<string>> VerifiedOrUnVerifiedRiderRequestAsync([FromQuery] Guid RiderId, [FromBody] KitchenRequestDto dto, CancellationToken cancellationToken)
        {
            return await _riderSerivce.VerifiedOrUnVerified(RiderId, dto, cancellationToken);
        }

        [HttpPut("block-rider")]
        public async Task<ResponseDto<string>> BlockRider([FromQuery] Guid riderId, [FromBody] RiderRequestDto dto, CancellationToken cancellationToken)
        {
            return await _riderSerivce.BlockRider(riderId, dto, cancellationToken);
        }

        /// <summary>
        /// No user id is passed in, so the service resolves whose column settings to return.
        /// </summary>
        [HttpGet("get-columns")]
        public async Task<ResponseDto<GetRiderColumnDto>> GetRiderColumnByUserId(CancellationToken cancellationToken)
        {
            return await _riderSerivce.GetRiderColumnByUserIdAsync(cancellationToken);
        }

        /// <summary>
        /// RiderColumnDto has no source attribute, but ApiController infers complex parameters from
        /// the request body.
        /// </summary>
        [HttpPut("Update-columns")]
        public async Task<ResponseDto<RiderColumnDto>> UpdateRiderColumnAsync(RiderColumnDto RiderColumn, CancellationToken cancellationToken)
        {
           return await _riderSerivce.UpdateRiderColumnAsync(RiderColumn, cancellationToken);
        }

        /// <summary>
        /// Returns the service's task directly instead of awaiting it, so this method builds no
        /// async state machine. The kitchenId query value is what the service receives as the id to
        /// delete.
        /// </summary>
        [HttpDelete("rider")]
        public Task<ResponseDto<string>> DeleteRider([FromQuery] Guid kitchenId, CancellationToken cancellationToken)
        {
            return _riderSerivce.DeleteRiderByIdAsync(kitchenId, cancellationToken);
        }
    }
}
