/*
 * Promotions are added and updated from the same PromotionDto, with update taking the promotion
 * Guid separately. Reads return PromotionViewModel, and the list is paged and filtered by key and
 * search strings.
 */
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Promotion;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Business.Abstract.SuperAdmin
{
    public interface IPromotionService
    {
        #region Promotion
        Task<ResponseDto<string>> AddPromotionAsync(PromotionDto promotionDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<PromotionViewModel>> GetPromotionByIdAsync(Guid id, CancellationToken cancellationToken = default);
        Task<ResponseDto<Response<List<PromotionViewModel>>>> GetAllPromotionsAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> UpdatePromotionAsync(Guid Id,PromotionDto promotionDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> DeletePromotionAsync(Guid id, CancellationToken cancellationToken = default);
        /// <summary>
        /// Status changes go through UpdatePromotionDto rather than the id and enum pair the banner
        /// service uses.
        /// </summary>
        Task<ResponseDto<string>> UpdatePromotionStatusAsync(UpdatePromotionDto updatePromotionDto, CancellationToken cancellationToken = default);
        #endregion

    }
}
