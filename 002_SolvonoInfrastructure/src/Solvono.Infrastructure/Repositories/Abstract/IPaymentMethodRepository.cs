/*
 * Declares the payment method data-access contract over the generic PaymentMethod repository. It
 * covers a filtered, paged listing of view models and a lookup that maps a string payment method
 * id to a nullable Guid. It also has three existence checks, keyed by a create DTO, an update DTO
 * or a Guid.
 */
using Solvono.DataObject.DTOs.PaymentMethod;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Models.Pagination;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Abstract
{
    public interface IPaymentMethodRepository : IGenericRepository<PaymentMethod>
    {
        /// <summary>
        /// Unlike the order and promotion listings, this listing takes no orderBy argument, so
        /// ordering is left to the implementation.
        /// </summary>
        Task<(List<PaymentMethodViewModel>, int)> GetPaymentMethodsAsync(Expression<Func<PaymentMethod, bool>> queryFilter, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default);
        Task<Guid?> GetPaymentMethodAsync(string PaymentMethodId, CancellationToken cancellationToken = default);
        Task<bool> GetPaymentMethodExistsAsync(PaymentMethodDto paymentMethodDto, CancellationToken cancellationToken = default);
        Task<bool> GetUpdatePaymentMethodExistsAsync(UpdatePaymentMethodDto paymentMethodDto, CancellationToken cancellationToken = default);
        Task<bool> GetPaymentMethodByIdExistsAsync(Guid PaymentMethodId, CancellationToken cancellationToken = default);
    }
}
