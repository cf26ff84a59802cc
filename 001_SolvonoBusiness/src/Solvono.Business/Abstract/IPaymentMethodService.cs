/*
 * Contract for payment-method work: creating a payment sheet from the Stripe DTOs, and getting,
 * updating or deleting a saved payment method by id.
 */
using Solvono.DataObject.DTOs.Stripe;
using Solvono.DataObject.Entities;

namespace Solvono.Business.Abstract;

public interface IPaymentMethodService
{
    Task<PaymentSheetCreateResponse> CreatePaymentSheet(CancellationToken cancellationToken = default);
    Task<PaymentMethod> GetPaymentMethodById(Guid id);
    Task UpdatePaymentMethod(PaymentMethod paymentMethod);
    Task DeletePaymentMethod(Guid id);
}
