/*
 * Covers banner create, read, update, delete and status change. Reads return GetBannerDto, with
 * the list paged and filtered by key and search strings, and writes reply with a string.
 */
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Banner;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Business.Abstract.SuperAdmin
{
    public interface IBannerService
    {
        #region Banner
        Task<ResponseDto<GetBannerDto>> GetBannerByIdAsync(Guid id, CancellationToken cancellationToken = default);
        Task<ResponseDto<Response<List<GetBannerDto>>>> GetAllBannersAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> DeleteBannerAsync(Guid id, CancellationToken cancellationToken = default);


        Task<ResponseDto<string>> UpdateBannerStatusAsync(Guid Id, GlobalEnums.Status status, CancellationToken cancellationToken = default);

        /// <summary>
        /// Add and update require a token, and update takes the banner Guid separately from its
        /// DTO.
        /// </summary>
        Task<ResponseDto<string>> AddBannerAsync(AddBannerDto bannerDto, CancellationToken cancellationToken);
        Task<ResponseDto<string>> UpdateBannerAsync(Guid Id, UpdateBannerDto bannerDto, CancellationToken cancellationToken);

        #endregion

    }
}
