/*
 * Supplies the shared pieces of the customer repository: Mapster's mapping from a customer to the
 * admin list row, the signed-in customer's profile query, a generic paged query that returns one
 * page with a total count, the mapping of orders into kitchen and rider review rows, and the
 * rebuilding of a past order line so it can be ordered again. The four rating dictionaries are
 * instance state that the review mappers only read, so they must be filled before any rows are
 * mapped. Otherwise a kitchen row shows rating 0 and a rider row shows a null rating.
 */
using System.Linq.Expressions;
using Mapster;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Models.Pagination;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    // Members the other pieces call
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        // Filled by the review lists (CustomerRepository.PendingOrderReviews.cs) before their rows are mapped
        private Dictionary<Guid?, double> kitchenRatings = new();
        /// <summary>
        /// Kitchen keys are Guid? so an order's KitchenId can be looked up as it stands, while
        /// rider keys are plain Guid, which is why RiderReviewMapping checks RiderId for null and
        /// uses .Value.
        /// </summary>
        private Dictionary<Guid?, int> kitchenRatedBy = new();
        private Dictionary<Guid, double> riderRatings = new();
        private Dictionary<Guid, int> riderRatedBy = new();

        // The admin's customer list shows the customer's user row
        static CustomerRepository() => TypeAdapterConfig<Customer, CustomerViewModel>.NewConfig()
            .Map(d => d.Email, s => s.User.Email).Map(d => d.Name, s => s.User.Name).Map(d => d.JoiningDate, s => s.User.CreatedAt)
            .Map(d => d.OtpVerified, s => s.User.Is_EmailOtpVerified).Map(d => d.SolvonoNum, s => s.User.SolvonoNumber).Map(d => d.Status, s => s.User.Status);

        #region Me

        /// <summary>
        /// Builds the whole profile in one database projection keyed by the user id rather than the
        /// customer id. A customer with no wallet gets a balance of 0, and an unknown user gives
        /// null.
        /// </summary>
        public async Task<CustomerMeViewModel?> GetCustomerMeAsync(Guid UserId, CancellationToken cancellationToken = default)
        {
            var customer = await _context.Customers
                .AsNoTracking()
                .Where(c => c.UserId == UserId)
                .Select(c => new CustomerMeViewModel
                {
                    Id = c.Id,
                    UserId = c.UserId,
                    Name = c.User.Name,
                    Email = c.User.Email,
                    PhoneNumber = c.PhoneNumber,
                    Biography = c.Biography,
                    Image = c.Image,
                    WalletBalance = c.User.Wallet != null ? c.User.Wallet.Balance : 0,
                    Addresses = c.CustomerAddresses.Select(a => new CustomerMeAddressVeiwModel
                    {
                        Id = a.Id,
                        Address = a.Address,
                        LongitudeLatitude = a.LongitudeLatitude,
                        IsDefault = a.IsDefault
                    }).ToList()
                })
                .FirstOrDefaultAsync(cancellationToken);

            if (customer is null)
                return null;

            // Replaces the stored image key with what the object storage service returns for it;
            // an empty or null key becomes null instead of being sent to storage.
            customer.Image = string.IsNullOrEmpty(customer.Image) ? null : _objectStorageService.GetObject(customer.Image, 30);
            // Picks the first address flagged as default, so several defaults resolve to the first
            // one listed and no default leaves this null.
            customer.DefaultAddress = customer.Addresses.FirstOrDefault(a => a.IsDefault);
            return customer;
        }

        #endregion

        #region Paged lists

        // One page of a table's rows with the count of all rows the filter keeps, mapped by name onto the view model
        private async Task<(List<TResult>, int)> GetRecordsWithCountAsync<TEntity, TResult>(
            Expression<Func<TEntity, bool>> queryFilter,
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy,
            Expression<Func<TEntity, TEntity>> selector,
            PaginationFilter validFilter,
            bool asNoTracking,
            CancellationToken cancellationToken) where TEntity : class
        {
            // A null filter becomes keep-all, so callers can page a whole table.
            IQueryable<TEntity> query = _context.Set<TEntity>().ApplyTracking(asNoTracking).Where(queryFilter ?? (e => true));

            // Counted before ordering and paging, so the total covers every filtered row, not only
            // the page: 35 matching rows with a page size of 10 still report 35.
            int totalRecords = await query.CountAsync(cancellationToken);

            // Without an orderBy, the rows come in whatever order the database returns them, so
            // pages may not be stable between calls.
            if (orderBy != null)
                query = orderBy(query);

            // The selector shapes the entity first, and ProjectToType then maps its members onto
            // TResult by name inside the query, using any Mapster configuration such as the static
            // one above.
            var records = await query.ApplyPagination(validFilter).Select(selector).ProjectToType<TResult>().ToListAsync(cancellationToken);

            return (records, totalRecords);
        }

        #endregion

        #region Review rows

        /// <summary>
        /// Rating is cut, not rounded, to two decimals: 4.567 becomes 456.7, then 456, then 4.56. A
        /// kitchen missing from the dictionaries gets 0 and 0, and the image is the first image
        /// with a non-empty path, or "".
        /// </summary>
        private CustomerPendingOrderReviewViewModel KitchenPendingReviewMapping(Order order)
        {
            return new CustomerPendingOrderReviewViewModel
            {
                OrderId = order.Id,
                InvoiceNo = order.InvoiceNo,
                OrderDate = order.CreatedAt,
                GrandTotal = order.GrandTotal,
                KitchenId = order.KitchenId,
                KitchenName = order.Kitchen?.Name,
                KitchenImage = order.Kitchen?.KitchenImages?.Where(i => !string.IsNullOrEmpty(i.Path)).Select(i => _objectStorageService.GetObject(i.Path, 30)).FirstOrDefault() ?? "",
                Rating = kitchenRatings.TryGetValue(order.KitchenId, out var rating) ? Math.Truncate(rating * 100) / 100 : 0,
                RatedBy = kitchenRatedBy.TryGetValue(order.KitchenId, out var ratedBy) ? ratedBy : 0
            };
        }

        /// <summary>
        /// Unlike kitchen rows, an unknown rider rating stays null, and an order with no rider gets
        /// Guid.Empty as its id. Trim stops a blank first or last name from leaving a stray space.
        /// </summary>
        private CustomerRiderReviewViewModel RiderReviewMapping(Order order)
        {
            return new CustomerRiderReviewViewModel
            {
                Id = order.Id,
                RiderId = order.RiderId ?? Guid.Empty,
                RiderName = order.Rider != null ? $"{order.Rider.FirstName} {order.Rider.LastName}".Trim() : null,
                Image = !string.IsNullOrEmpty(order.Rider?.Image) ? _objectStorageService.GetObject(order.Rider.Image, 30) : "",
                Rating = order.RiderId != null && riderRatings.TryGetValue(order.RiderId.Value, out var rating) ? Math.Truncate(rating * 100) / 100 : null,
                RatedBy = order.RiderId != null && riderRatedBy.TryGetValue(order.RiderId.Value, out var ratedBy) ? ratedBy : 0
            };
        }

        #endregion

        #region Order again

        // One line of a previous order as it can be ordered now; null when its food or its size variant is gone.
        // The lookups hold the rows that still exist, keyed by id (anonymous types, read by name).
        private ReOrderFoodItemViewModel? ProcessOrderItemOptimized<TFood, TSizeVariant, TSection, TOption>(
            PreviousOrderSizeVariantsViewModel item,
            Dictionary<Guid, TFood> foodItems,
            Dictionary<Guid, TSizeVariant> sizeVariants,
            Dictionary<Guid, TSection> sections,
            Dictionary<Guid, TOption> options)
        {
            // The line is only usable if both its food item and its size variant still exist; null
            // tells the caller to drop it.
            if (!foodItems.TryGetValue(item.FoodItemId, out var foodItem) || !sizeVariants.TryGetValue(item.SizeVariantId, out var sizeVariant))
                return null;

            // The lookups hold anonymous types, so members are bound at run time by name, and a
            // lookup type without a member read here throws when this runs rather than failing at
            // compile time.
            dynamic food = foodItem;
            dynamic variant = sizeVariant;

            return new ReOrderFoodItemViewModel
            {
                FoodItemId = food.Id,
                Name = food.Name,
                Image = food.Image,
                Discount = food.Discount,
                DiscountType = food.DiscountType,
                GstTaxPercentage = food.GstTaxPercentage,
                SizeVariantId = variant.Id,
                SizeVariantName = variant.Name,
                Amount = variant.Amount,
                Quantity = item.Quantity,
                SpecialInstructions = item.SpecialInstructions,
                Sections = (item.Sections ?? new List<PrevOrderSectionViewModel>())
                    .Where(s => sections.ContainsKey(s.FoodItemSectionId))
                    .Select(s =>
                    {
                        // Sections absent from the lookup are silently left out, and a null
                        // section list counts as empty, so a reordered line keeps only the choices
                        // that still exist.
                        dynamic section = sections[s.FoodItemSectionId];
                        return new ReOrderFoodItemSectionViewModel
                        {
                            Id = section.Id,
                            Title = section.Title,
                            SectionType = section.SectionType,
                            IsRequired = section.IsRequired,
                            HasPrice = section.HasPrice,
                            Options = (s.Options ?? new List<PrevOrderOptionViewModel>())
                                .Where(o => options.ContainsKey(o.FoodItemSectionOptionId))
                                .Select(o =>
                                {
                                    // Titles and amounts come from the current option rows, while
                                    // quantity and instructions come from the old order, so prices
                                    // reflect today's values.
                                    dynamic option = options[o.FoodItemSectionOptionId];
                                    return new ReOrderSectionOptionViewModel
                                    {
                                        Id = option.Id,
                                        Title = option.Title,
                                        Amount = option.Amount
                                    };
                                }).ToList()
                        };
                    }).ToList()
            };
        }

        #endregion
    }
}
