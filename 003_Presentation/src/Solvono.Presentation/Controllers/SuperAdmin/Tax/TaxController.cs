/*
 * Serves the super-admin tax endpoints under superadmin/tax, all behind AdminsOnlyPolicy. Each
 * action forwards its query or JSON-body input to the injected ITaxService and returns the
 * service's ResponseDto as is. Listing is paged by a PaginationFilter bound from the query,
 * narrowed by key and search. Adding returns the new tax's Guid, and status changes travel in
 * their own body DTO.
 */
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.Tax;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.SuperAdmin.Tax
{
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [Route("superadmin/tax")]
    [ApiController]
    public class TaxController : ControllerBase
    {
        private readonly ITaxService _taxService;

        public TaxController(ITaxService taxService)
        {
            _taxService = taxService;
        }

        [HttpGet("all")]
        public async Task<ResponseDto<Response<List<TaxesViewModel>>>> GetTaxesAsync([FromQuery] PaginationFilter filter, string key, string search, CancellationToken cancellationToken)
        {
            return await _taxService.GetTaxesAsync(filter, key, search, cancellationToken);
        }

        [HttpPost("add")]
        public async Task<ResponseDto<Guid>> AddTaxAsync([FromBody] AddTaxDto addTaxDto, CancellationToken cancellationToken)
        {
            return await _taxService.AddTaxAsync(addTaxDto, cancellationToken);
        }

        [HttpPut("update")]
        public async Task<ResponseDto<UpdateTaxViewModel>> UpdateTaxAsync([FromBody] UpdateTaxDto updateTaxDto, CancellationToken cancellationToken)
        {
            return await _taxService.UpdateTaxAsync(updateTaxDto, cancellationToken);
        }

        [HttpPut("update-status")]
        public async Task<ResponseDto<string>> UpdateTaxStatusAsync([FromBody] UpdateTaxStatusDto updateTaxStatusDto, CancellationToken cancellationToken)
        {
            return await _taxService.UpdateTaxStatusAsync(updateTaxStatusDto, cancellationToken);
        }

        /// <summary>
        /// The id comes from the query string, as in DELETE superadmin/tax/delete?id=…; if the id
        /// is missing, Guid.Empty is forwarded.
        /// </summary>
        [HttpDelete("delete")]
        public async Task<ResponseDto<string>> DeleteTaxAsync([FromQuery] Guid id, CancellationToken cancellationToken)
        {
            return await _taxService.DeleteTaxAsync(id, cancellationToken);
        }
    }
}
