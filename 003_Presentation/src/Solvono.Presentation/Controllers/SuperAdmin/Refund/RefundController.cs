/*
 * Admin-only endpoints that forward refund requests to the refund service: create, fetch by id,
 * paged listing with key and search, update, delete, and a list of kitchens by name. Most actions
 * return object, so the body takes the shape of whatever the service returns. Only the listing
 * declares a ResponseDto type.
 */
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Faq;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solvono.Presentation.Controllers.SuperAdmin.Refund
{
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [ApiController]
    [Route("superadmin/[controller]")]
    public class RefundController : ControllerBase
    {
        private readonly IRefundService _refundService;
        public RefundController(IRefundService refundService)
        {
            _refundService = refundService;
        }

        [HttpPost("add")]
        public async Task<object> AddRefund([FromBody] RefundDto refundDto, CancellationToken cancellationToken)
        {
            return await _refundService.AddRefundAsync(refundDto, cancellationToken);
        }

        [HttpGet("getby/{id}")]
        public async Task<object> GetRefundById(Guid id, CancellationToken cancellationToken)
        {
            return await _refundService.GetRefundByIdAsync(id, cancellationToken);
        }

        /// <summary>
        /// Pagination settings bind from the query string, while key and search are simple strings
        /// inferred from the query as well. All three pass straight through to the service.
        /// </summary>
        [HttpGet("all")]
        public async Task<ResponseDto<Response<List<GetRefundDto>>>> GetAllRefunds([FromQuery] PaginationFilter filter, string key, string search, CancellationToken cancellationToken)
        {
            return await _refundService.GetAllRefundsAsync(filter, key, search, cancellationToken);
        }

        [HttpPut("update/{id}")]
        public async Task<object> UpdateRefund([FromBody] GetRefundDto getRefund, CancellationToken cancellationToken)
        {
            return await _refundService.UpdateRefundAsync(getRefund, cancellationToken);
        }

        /// <summary>
        /// Deletes the refund whose Guid appears in the route. A route value that is not a valid
        /// Guid fails binding and gets an automatic 400 under ApiController.
        /// </summary>
        [HttpDelete("{id}")]
        public async Task<object> DeleteDelete(Guid id, CancellationToken cancellationToken)
        {
            return await _refundService.DeleteRefundAsync(id, cancellationToken);
        }

        /// <summary>
        /// Returns the refund service's kitchen list and needs no input beyond the cancellation
        /// token. ASP.NET Core binds that token to the request's abort signal.
        /// </summary>
        [HttpGet("all-kitchens")]
        public async Task<object> GetAllKitchens(CancellationToken cancellationToken)
        {
            return await _refundService.GetAllKitchensByNameAsync(cancellationToken);
        }
    }
}
