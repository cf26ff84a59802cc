/*
 * Declares billing-plan data access over the generic BillingPlan repository. It covers plan
 * features looked up by plan id, plans combined with their features, and kitchen transaction DTOs
 * with a payment total.
 */
using Solvono.DataObject.DTOs.SuperAdmin.Billing;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Abstract
{
    public interface IBillingRepository : IGenericRepository<BillingPlan>
    {
        Task<List<BillingPlanFeatures>> GetBillingPlanFeaturesByIdAsync(Guid billingid, CancellationToken cancellationToken);
        /// <summary>
        /// Removes the features tied to one billing plan id and reports the outcome as a bool.
        /// </summary>
        Task<bool> RemoveBillingPlanFeaturesByIdAsync(Guid billingid, CancellationToken cancellationToken);
        Task<BillingPlanViewModel> GetBillingPlanAndFeaturesByIdAsync(Guid billingid, CancellationToken cancellationToken);
        Task<List<BillingPlanViewModel>> GetBillingPlanAndFeaturesAsync(CancellationToken cancellationToken);
        /// <summary>
        /// The cancellation token is optional here and in the two methods below, unlike the
        /// plan-feature methods above.
        /// </summary>
        Task<List<KitchenTransactionDto>> GetKitchenTransactionsAsync(CancellationToken cancellationToken = default);
        Task<decimal> GetTotalPaymentAmountAsync(CancellationToken cancellationToken = default);
        Task<KitchenTransactionDto> GetKitchenTransactionsByIdAsync(Guid id, CancellationToken cancellationToken = default);
    }
}
