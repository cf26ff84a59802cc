/*
 * Reads stored payment-method rows for paged listings and existence checks. The main listing
 * method counts the filtered rows and returns an empty page early when none match. Otherwise it
 * fetches one newest-first page and fills each row with card details fetched from Stripe by the
 * row's stored Stripe identifier. When there is no identifier, or Stripe raises an error, it falls
 * back to the stored name and fixed placeholders. A second listing builds its view models from
 * stored columns inside the query, and the other methods are single-row lookups by Stripe
 * identifier, card number plus expiry, or primary key.
 */
using Solvono.DataObject.DTOs.PaymentMethod;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Main.Solvono.Shared.TaltevioConstant;
using Microsoft.EntityFrameworkCore;
using Stripe;
using System.Linq.Expressions;
using PaymentMethod = Solvono.DataObject.Entities.PaymentMethod;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class PaymentMethodRepository : GenericRepository<PaymentMethod>, IPaymentMethodRepository
    {
        /// <summary>
        /// The same context instance is also handed to the generic base repository; this field is
        /// used for queries on the PaymentMethods set.
        /// </summary>
        private readonly ApplicationDbContext _context;
        public PaymentMethodRepository(ApplicationDbContext context) : base(context)
        {
            _context = context;
        }

        public async Task<(List<PaymentMethodViewModel>, int)> GetPaymentMethodsAsync(Expression<Func<PaymentMethod, bool>>? queryFilter, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            // Created without options, so requests go out with the globally configured Stripe API
            // key and settings.
            var stripeService = new PaymentMethodService();

            // A null filter is replaced with a match-all predicate, so every row is counted and
            // listed.
            var paymentMethodQuery = _context.PaymentMethods.Where(queryFilter ?? (k => true)).AsQueryable().ApplyTracking(asNoTracking);
            // The count is taken before pagination, so it is the total across all pages, not the
            // size of the returned page.
            var paymentMethodCount = await paymentMethodQuery.CountAsync(cancellationToken);

            if (paymentMethodCount == 0) return (new List<PaymentMethodViewModel>(), paymentMethodCount);

            // Ordering comes before pagination so each page is cut from the newest-first sequence;
            // only the listed columns are loaded.
            var paymentMethods = await paymentMethodQuery
                  .OrderByDescending(k => k.CreatedAt)
                  .Select(k => new { k.Id, k.PaymentMethodId, k.CardType, k.CardHolderName, k.ExpiryDate })
                  .ApplyPagination(validFilter)
                  .ToListAsync(cancellationToken);

            var paymentMethodViewModels = new List<PaymentMethodViewModel>();
            
            // Stripe is called once per row, one after another, so a page of 10 rows with Stripe
            // identifiers makes 10 sequential remote requests.
            foreach (var pm in paymentMethods)
            {
                // These defaults survive when the row has no Stripe identifier or the Stripe call
                // throws.
                string cardNumber = Constants.DefaultStripeCardDisplay;
                string cvv = "***";
                string cardHolderName = pm.CardHolderName ?? "";
                string expiryDate = "";

                if (!string.IsNullOrEmpty(pm.PaymentMethodId))
                {
                    // A StripeException is swallowed so one failing row keeps its defaults instead
                    // of failing the whole page; other exceptions still propagate.
                    try
                    {
                        var stripePaymentMethod = await stripeService.GetAsync(pm.PaymentMethodId, cancellationToken: cancellationToken);

                        if (stripePaymentMethod.Card != null)
                        {
                            // Only the last four digits from Stripe are shown, behind a fixed
                            // mask.
                            cardNumber = $"**** **** **** {stripePaymentMethod.Card.Last4}";
                            cvv = "***";
                            // The D2 format pads the month, so ExpMonth 3 and ExpYear 2027 give
                            // "03/2027".
                            expiryDate = $"{stripePaymentMethod.Card.ExpMonth:D2}/{stripePaymentMethod.Card.ExpYear}";
                        }

                        // The Stripe billing name replaces the stored holder name only when Stripe
                        // has one.
                        if (stripePaymentMethod.BillingDetails?.Name != null)
                        {
                            cardHolderName = stripePaymentMethod.BillingDetails.Name;
                        }
                    }
                    catch (StripeException)
                    {
                        //SKIP
                    }
                }

                paymentMethodViewModels.Add(new PaymentMethodViewModel
                {
                    Id = pm.Id,
                    CardType = pm.CardType,
                    CardNumber = cardNumber,
                    CardHolderName = cardHolderName,
                    ExpiryDate = expiryDate,
                    CVV = cvv
                });
            }

            return (paymentMethodViewModels, paymentMethodCount);
        }

        /// <summary>
        /// Needs no Stripe calls: null card number and holder name become empty strings, expiry is
        /// formatted as month/day/year, and CVV is always empty.
        /// </summary>
        public async Task<(List<PaymentMethodViewModel> paymentMethodViewModels, int paymentMethodCount)> GetPaymentMethodsAsync1(Expression<Func<PaymentMethod, bool>>? queryFilter, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var paymentMethodQuery = _context.PaymentMethods.Where(queryFilter ?? (k => true)).AsQueryable().ApplyTracking(asNoTracking);
            var paymentMethodCount = await paymentMethodQuery.CountAsync(cancellationToken);

            if (paymentMethodCount == 0) return (new List<PaymentMethodViewModel>(), paymentMethodCount);

            var paymentMethodViewModels = await paymentMethodQuery
                  .OrderByDescending(k => k.CreatedAt)
                  .Select(k => new PaymentMethodViewModel
                  {
                      Id = k.Id,
                      CardType = k.CardType,
                      CardNumber = k.CardNumber != null ? k.CardNumber : "",
                      CardHolderName = k.CardHolderName != null ? k.CardHolderName : "",
                      ExpiryDate = k.ExpiryDate.HasValue ? k.ExpiryDate.Value.ToString("MM/dd/yyyy") : "",
                      CVV = ""
                  })
                  .ApplyPagination(validFilter)
                  .ToListAsync(cancellationToken);

            return (paymentMethodViewModels, paymentMethodCount);
        }

        public async Task<Guid?> GetPaymentMethodAsync(string PaymentMethodId, CancellationToken cancellationToken = default)
        {
            // Takes the first row with that Stripe identifier, without ordering, and returns null
            // when there is none.
            var result = await _context.PaymentMethods.Where(p => p.PaymentMethodId == PaymentMethodId).FirstOrDefaultAsync(cancellationToken);
            return result?.Id;
        }

        public async Task<bool> GetPaymentMethodExistsAsync(PaymentMethodDto paymentMethodDto, CancellationToken cancellationToken = default)
        {
            // True when any stored row has exactly this card number and expiry date.
            var result = await _context.PaymentMethods.Where(p => p.CardNumber == paymentMethodDto.CardNumber && p.ExpiryDate == paymentMethodDto.ExpiryDate).FirstOrDefaultAsync(cancellationToken);
            return result != null;
        }

        public async Task<bool> GetUpdatePaymentMethodExistsAsync(UpdatePaymentMethodDto paymentMethodDto, CancellationToken cancellationToken = default)
        {
            // Same match as the create check, but its values come from the update DTO.
            var result = await _context.PaymentMethods.Where(p => p.CardNumber == paymentMethodDto.CardNumber && p.ExpiryDate == paymentMethodDto.ExpiryDate).FirstOrDefaultAsync(cancellationToken);
            return result != null;
        }

        public async Task<bool> GetPaymentMethodByIdExistsAsync(Guid paymentMethodId, CancellationToken cancellationToken = default)
        {
            // Checks for a row by its primary key.
            var result = await _context.PaymentMethods.Where(p => p.Id == paymentMethodId).FirstOrDefaultAsync(cancellationToken);
            return result != null;
        }
    }
}
