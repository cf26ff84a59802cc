/*
 * Provides admin-only create, update, list, fetch, delete and status-change actions for banners
 * under superadmin/banner. Each action awaits the matching IBannerService call and returns its
 * ResponseDto unchanged.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using Solvono.Business.Abstract.SuperAdmin;
using Solvono.DataObject.DTOs.SuperAdmin.Banner;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Enums;
using Solvono.DataObject.DTOs.Response;
namespace Solvono.Presentation.Controllers.SuperAdmin.Banners
{
    [Authorize(Policy = "AdminsOnlyPolicy")]
    [Route("superadmin/banner")]
    [ApiController]
    public class BannerController : Controller
    {
        private readonly IBannerService _bannerService;
        public BannerController(IBannerService bannerRepository)
        {
            _bannerService = bannerRepository;
        }

        // POST
        [HttpPost("add")]
        public async Task<ResponseDto<string>> AddBanner([FromForm] AddBannerDto bannerDto, CancellationToken cancellationToken)
        {
            return await _bannerService.AddBannerAsync(bannerDto, cancellationToken);
        }

        // PUT
        [HttpPut("update")]
        public async Task<ResponseDto<string>> UpdateBanner([FromQuery] Guid Id, [FromForm] UpdateBannerDto bannerDto, CancellationToken cancellationToken)
        {
            return await _bannerService.UpdateBannerAsync(Id, bannerDto, cancellationToken);
        }

        // GET
        [HttpGet("all")]
        public async Task<ResponseDto<Response<List<GetBannerDto>>>> GetAllBanners([FromQuery] PaginationFilter filter, string? key, string? search, CancellationToken cancellationToken)
        {
            return await _bannerService.GetAllBannersAsync(filter, key, search, cancellationToken);
        }

        /// <summary>
        /// With no {id} in the template, id is read from the query, as in GET
        /// superadmin/banner/get?id=..., whereas DeleteBanner takes it from the path.
        /// </summary>
        [HttpGet("get")]
        public async Task<ResponseDto<GetBannerDto>> GetBannerById(Guid id, CancellationToken cancellationToken)
        {
            return await _bannerService.GetBannerByIdAsync(id, cancellationToken);
        }

        // DELETE
        [HttpDelete("{id}")]
        public async Task<ResponseDto<string>> DeleteBanner(Guid id, CancellationToken cancellationToken)
        {
            return await _bannerService.DeleteBannerAsync(id, cancellationToken);
        }

        // PUT - Update Banner Status
        [HttpPut("update-status/{id}")]
        public async Task<ResponseDto<string>> UpdateBannerStatusAsync([FromRoute] Guid Id, [FromQuery] GlobalEnums.Status status, CancellationToken cancellationToken)
        {
            return await _bannerService.UpdateBannerStatusAsync(Id, status, cancellationToken);
        }
    }
}
