/*
 * Routes admin-only HTTP requests for promotions to the promotion service: add, fetch one, list
 * with paging and search, update, delete and change status. Each action awaits the matching
 * service call and returns its ResponseDto unchanged, so success and failure reporting come from
 * the service. Only the status update changes its input before making the call.
 */
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Promotion;
using Solvono.Shared.Models.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solvono.Presentation.Controllers.SuperAdmin.Promotion
{
    /// <summary>
    /// The [controller] token resolves to the class name without the Controller suffix, which gives
    /// paths such as superadmin/Promotion/add.
    /// </summary>
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [ApiController]
    [Route("superadmin/[controller]")]
    public class PromotionController : Controller
    {
        private readonly IPromotionService _promotionService;
        public PromotionController(IPromotionService promotionService)
        {
            _promotionService = promotionService;
        }

        [HttpPost("add")]
        public async Task<ResponseDto<string>> AddPromotion([FromBody] PromotionDto promotionDto, CancellationToken cancellationToken)
        {
            return await _promotionService.AddPromotionAsync(promotionDto, cancellationToken);
        }

        [HttpGet("{id}")]
        public async Task<ResponseDto<PromotionViewModel>> GetPromotionById(Guid id, CancellationToken cancellationToken)
        {
            return await _promotionService.GetPromotionByIdAsync(id, cancellationToken);
        }

        /// <summary>
        /// Paging fields bind from the query string, and the simple key and search values are also
        /// inferred as query parameters. They are forwarded unchanged for the service to interpret.
        /// </summary>
        [HttpGet("all")]
        public async Task<ResponseDto<Response<List<PromotionViewModel>>>> GetAllPromotions([FromQuery] PaginationFilter filter, string key, string search, CancellationToken cancellationToken)
        {
            return await _promotionService.GetAllPromotionsAsync(filter, key, search, cancellationToken);
        }

        [HttpPut("update/{id}")]
        public async Task<ResponseDto<string>> UpdatePromotion(Guid Id ,[FromBody] PromotionDto promotionDto, CancellationToken cancellationToken)
        {
            return await _promotionService.UpdatePromotionAsync(Id, promotionDto, cancellationToken);
        }

        /// <summary>
        /// Removes the promotion named in the route. Any not-found or failure outcome comes back
        /// inside the service's ResponseDto.
        /// </summary>
        [HttpDelete("{id}")]
        public async Task<ResponseDto<string>> DeletePromotion(Guid id, CancellationToken cancellationToken)
        {
            return await _promotionService.DeletePromotionAsync(id, cancellationToken);
        }

        [HttpPut("update-status/{id}")]
        public async Task<ResponseDto<string>> UpdatePromotionStatusAsync([FromRoute] Guid id, [FromQuery] UpdatePromotionDto updatePromotionDto, CancellationToken cancellationToken)
        {
            // The id from the URL overwrites any Id bound from the query string, so the service
            // always acts on the promotion named in the route.
            updatePromotionDto.Id = id;
            return await _promotionService.UpdatePromotionStatusAsync(updatePromotionDto, cancellationToken);
        }
    }
}
