/*
 * Reads billing plans with their features and payment transactions through an EF Core
 * ApplicationDbContext, and also inherits the generic repository operations for BillingPlan. The
 * plan queries eager-load each plan's features with Include and map the loaded entities into
 * BillingPlanViewModel objects in memory. The transaction queries project straight into
 * KitchenTransactionDto, so that mapping is translated into the SQL. Only
 * RemoveBillingPlanFeaturesByIdAsync writes, and it calls SaveChangesAsync itself, which also
 * commits any other pending changes tracked on the same context.
 */
using Solvono.DataObject.DTOs.SuperAdmin.Billing;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Helpers.TimeZoneHelper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class BillingRepository : GenericRepository<BillingPlan>, IBillingRepository
    {
        /// <summary>
        /// Used for the queries on sets other than BillingPlan, such as BillingPlanFeatures and
        /// PaymentTransactions.
        /// </summary>
        private readonly ApplicationDbContext _context;
        private readonly ITimeZoneHelper _timeZoneHelper;
        public BillingRepository(ApplicationDbContext context, ITimeZoneHelper timeZoneHelper) : base(context)
        {
            _context = context;
            _timeZoneHelper = timeZoneHelper;
        }

        /// <summary>
        /// Gives an empty list rather than null when the plan has no features or the id matches no
        /// plan.
        /// </summary>
        public async Task<List<BillingPlanFeatures>> GetBillingPlanFeaturesByIdAsync(Guid billingid, CancellationToken cancellationToken)
        {
            return await _context.BillingPlanFeatures
                                 .Where(b => b.BillingPlanId == billingid)
                                 .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// The matching rows are loaded first because RemoveRange needs tracked entities, and each
        /// one becomes its own delete when the changes are saved.
        /// </summary>
        public async Task<bool> RemoveBillingPlanFeaturesByIdAsync(Guid billingid, CancellationToken cancellationToken)
        {
            var features = await _context.BillingPlanFeatures
                                         .Where(b => b.BillingPlanId == billingid)
                                         .ToListAsync(cancellationToken);

            // Nothing matched, so the method returns false without saving; callers cannot tell an
            // unknown plan from a plan with no features.
            if (!features.Any())
            {
                return false;
            }

            _context.BillingPlanFeatures.RemoveRange(features);
            await _context.SaveChangesAsync(cancellationToken);
            return true;
        }

        /// <summary>
        /// The Include loads the features in the same query, which fills the BillingPlanFeatures
        /// collection that the mapping below reads; the method returns null when no plan has the
        /// id.
        /// </summary>
        public async Task<BillingPlanViewModel?> GetBillingPlanAndFeaturesByIdAsync(Guid billingid, CancellationToken cancellationToken)
        {
            var billingPlan = await _context.BillingPlans
                                             .Include(bpf => bpf.BillingPlanFeatures)
                                             .Where(b => b.Id == billingid)
                                             .FirstOrDefaultAsync(cancellationToken);

            if (billingPlan == null)
            {
                return null;
            }

            // Each feature's Feature text is copied into the Features property of its
            // BillingPlansFeatures item, so a plan with three feature rows maps to a list of three
            // items.
            var billingPlanViewModel = new BillingPlanViewModel
            {
                Id = billingPlan.Id,
                Name = billingPlan.Name,
                Description = billingPlan.Description,
                Price = billingPlan.Price,
                DurationInMonths = billingPlan.DurationInMonths,
                UserId = billingPlan.UserId,
                Features = billingPlan.BillingPlanFeatures.Select(f => new BillingPlansFeatures
                {
                    Id = f.Id,
                    Features = f.Feature
                }).ToList()
            };

            return billingPlanViewModel;


        }

        public async Task<List<BillingPlanViewModel>> GetBillingPlanAndFeaturesAsync(CancellationToken cancellationToken)
        {
            var billingPlans = await _context.BillingPlans
                                             .Include(bpf => bpf.BillingPlanFeatures)
                                             .ToListAsync(cancellationToken);
            // With an empty table the method returns a fresh empty list and does no mapping.
            if (!billingPlans.Any())
            {
                return new List<BillingPlanViewModel>();
            }


            var billingPlanViewModels = billingPlans.Select(bp => new BillingPlanViewModel
            {
                Id = bp.Id,
                Name = bp.Name,
                Description = bp.Description,
                Price = bp.Price,
                DurationInMonths = bp.DurationInMonths,
                UserId = bp.UserId,
                Features = bp.BillingPlanFeatures.Select(f => new BillingPlansFeatures
                {
                    Id = f.Id,
                    Features = f.Feature
                }).ToList()
            }).ToList();

            return billingPlanViewModels;

        }

        /// <summary>
        /// The query ends in a Select projection, so EF Core turns the navigations used inside it
        /// into joins. Tax is always 0, Commsion carries the order's KitchenFeePercentage rather
        /// than an amount, and Balance equals OrderAmount.
        /// </summary>
        public async Task<List<KitchenTransactionDto>> GetKitchenTransactionsAsync(CancellationToken cancellationToken = default)
        {
            return await _context.PaymentTransactions
                .Include(p => p.Order)
                    .ThenInclude(o => o.Kitchen)
                .Include(p => p.Order.Customer)
                .Where(p => p.OrderId != null) // kitchen transactions are the orders'; a rider's top-up has none
                .Select(p => new KitchenTransactionDto
                {
                    Id = p.Id,
                    InvoiceNo = p.Order.InvoiceNo,
                    KitchenName = p.Order.Kitchen.Name,
                    CustomerName = p.Order.Customer.User.Name,
                    OrderAmount = p.Order.GrandTotal,
                    Tax = 0,
                    Commsion = p.Order.KitchenFeePercentage,
                    Balance = p.Order.GrandTotal
                })
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Unlike the list method, this one filters on the id alone with no OrderId check, and it
        /// returns null when no transaction has that id.
        /// </summary>
        public async Task<KitchenTransactionDto?> GetKitchenTransactionsByIdAsync(Guid id, CancellationToken cancellationToken = default)
        {
            return await _context.PaymentTransactions
                .Include(p => p.Order)
                    .ThenInclude(o => o.Kitchen)
                .Include(p => p.Order.Customer)
                .Where(pt => pt.Id == id)
                .Select(p => new KitchenTransactionDto
                {
                    Id = p.Id,
                    InvoiceNo = p.Order.InvoiceNo,
                    KitchenName = p.Order.Kitchen.Name,
                    CustomerName = p.Order.Customer.User.Name,
                    OrderAmount = p.Order.GrandTotal,
                    Tax = 0, 
                    Commsion = p.Order.KitchenFeePercentage,
                    Balance = p.Order.GrandTotal
                })
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Sums Amount over every payment transaction, including the ones that have no order and
        /// are skipped by GetKitchenTransactionsAsync; an empty table gives 0.
        /// </summary>
        public async Task<decimal> GetTotalPaymentAmountAsync(CancellationToken cancellationToken = default)
        {
            return await _context.PaymentTransactions
                .SumAsync(p => p.Amount, cancellationToken);
        }

    }

}
