/*
 * Manages billing plans and kitchen transactions. Adding echoes back a BillingPlanDto and updating
 * returns an UpdateBillingPlanDto, while reads return BillingPlanViewModel. Only
 * AddBillingPlanAsync gives its token no default.
 */
using Solvono.DataObject.DTOs.Response;
using Solvono.DataObject.DTOs.SuperAdmin.Billing;

namespace Solvono.Business.Abstract.SuperAdmin
{
    public interface IBillingService
    {
        #region BillingPlan
        Task<ResponseDto<BillingPlanDto>> AddBillingPlanAsync(BillingPlanDto billingPlanDto, CancellationToken cancellationToken);
        Task<ResponseDto<BillingPlanViewModel>> GetBillingPlanByIdAsync(Guid id, CancellationToken cancellationToken = default);
        Task<ResponseDto<List<BillingPlanViewModel>>> GetAllBillingPlansAsync(CancellationToken cancellationToken = default);
        Task<ResponseDto<UpdateBillingPlanDto>> UpdateBillingPlanAsync(UpdateBillingPlanDto billingPlanDto, CancellationToken cancellationToken = default);
        Task<ResponseDto<string>> DeleteBillingPlanAsync(Guid id, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes no filter or paging parameters, and results come back in a single
        /// KitchenTransactionResponseDto.
        /// </summary>
        Task<ResponseDto<KitchenTransactionResponseDto>> GetAllKitchenTransactionAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns one KitchenTransactionDto for the given Guid.
        /// </summary>
        Task<ResponseDto<KitchenTransactionDto>> DownloadTransactionMethod(Guid id, CancellationToken cancellationToken = default);
        #endregion

    }
}
