/*
 * Refund create, read, update and delete plus a kitchen list by name. Add and update return the
 * Refund entity, reads return GetRefundDto, and every token is required.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Faq;
using Solvono.DataObject.Entities;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Business.Abstract.SuperAdmin
{
    public interface IRefundService
    {
        #region Refund
        Task<ResponseDto<Refund>> AddRefundAsync(RefundDto refundDto, CancellationToken cancellationToken);
        Task<ResponseDto<GetRefundDto>> GetRefundByIdAsync(Guid id, CancellationToken cancellationToken);
        Task<ResponseDto<IEnumerable<GetRefundDto>>> GetAllRefundsAsync(CancellationToken cancellationToken);
        Task<ResponseDto<Refund>> UpdateRefundAsync(GetRefundDto refundDto, CancellationToken cancellationToken);

        Task<ResponseDto<string>> DeleteRefundAsync(Guid id, CancellationToken cancellationToken);

        Task<ResponseDto<List<KitchenBasicViewModel>>> GetAllKitchensByNameAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Overloads GetAllRefundsAsync: the token-only version returns an unpaged IEnumerable,
        /// while this one returns a paged Response&lt;List&lt;T&gt;&gt; filtered by key and search.
        /// </summary>
        Task<ResponseDto<Response<List<GetRefundDto>>>> GetAllRefundsAsync(PaginationFilter filter, string key, string search, CancellationToken cancellationToken);

        #endregion
    }
}
