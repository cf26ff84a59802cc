/*
 * Handles payment-method operations by passing each call straight to the payment-method
 * repository, with ids and entities forwarded unchanged. The unit of work, mapper, JWT token,
 * time-zone helper and logger go to the base service, while the repository and Stripe service are
 * kept in fields set once here.
 */
using AutoMapper;
using Solvono.Business.Abstract;
using Serilog;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.UnitOfWork;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.DataObject.DTOs.Stripe;
using Solvono.DataObject.Entities;
using Solvono.DataObject.DTOs.Response;
using Solvono.Shared.Models.Pagination;
using Solvono.DataObject.DTOs.PaymentMethod;

namespace Solvono.Business.Concrete;

public class PaymentMethodService : BaseService, IPaymentMethodService
{
    private readonly IPaymentMethodRepository _paymentMethodRepository;
    private readonly IStripeService _stripeService;
    
    public PaymentMethodService(
        IPaymentMethodRepository paymentMethodRepository,
        IStripeService stripeService,
        IUnitOfWork unitOfWork, 
        IJwtToken jwtToken, 
        IMapper mapper, 
        ITimeZoneHelper timeZoneHelper, 
        ILogger logger) 
        : base(unitOfWork, jwtToken, mapper, timeZoneHelper, logger)
    {
        _paymentMethodRepository = paymentMethodRepository;
        _stripeService = stripeService;
    }

    public async Task<PaymentSheetCreateResponse> CreatePaymentSheet(CancellationToken cancellationToken = default)
    {
        return new PaymentSheetCreateResponse();
    }

    public async Task<PaymentMethod> GetPaymentMethodById(Guid id)
    {
        // The result is whatever GetByIdAsync yields; how an unknown id is handled is left to the
        // repository.
        return await _paymentMethodRepository.GetByIdAsync(id);
    }

    public async Task UpdatePaymentMethod(PaymentMethod paymentMethod)
    {
        // The entity is saved as given, with no mapping or checks in this method.
        await _paymentMethodRepository.UpdateAsync(paymentMethod);
    }

    public async Task DeletePaymentMethod(Guid id)
    {
        // No lookup comes before the delete, so a missing id is handled by the repository.
        await _paymentMethodRepository.DeleteAsync(id);
    }
}
