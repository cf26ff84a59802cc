/*
 * Builds a reorder view from a customer's previous order lines. It collects the distinct food
 * item, size variant, section and option ids those lines reference, and loads each kind in one
 * read-only query into a dictionary keyed by id. Each order line is then passed with these four
 * lookups to ProcessOrderItemOptimized, and lines for which it returns null are dropped. A food
 * item's image is the object-storage result for its first image with a non-empty path, or an empty
 * string when it has none.
 */
#nullable disable
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.DataObject.Entities;
using Solvono.Shared.Enums;
using Solvono.DataObject.DTOs.Customer;
using Solvono.Infrastructure.Services.ObjectStorage;
using Microsoft.EntityFrameworkCore;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        /// <summary>
        /// orderData must hold at least one line, because First() below throws on an empty list.
        /// Every line's Sections, and every section's Options, must be non-null, or SelectMany
        /// throws.
        /// </summary>
        public async Task<ReOrderViewModel> GetReOrderFoodsDetailsAsync(List<PreviousOrderSizeVariantsViewModel> orderData, CancellationToken cancellationToken)
        {

            // Pre-fetch related data to avoid N+1 queries
            var foodItemIds = orderData.Select(s => s.FoodItemId).Distinct().ToList();
            // Distinct keeps each id once in the query's Contains filter. An id with no matching
            // row just has no dictionary entry.
            var sizeVariantIds = orderData.Select(s => s.SizeVariantId).Distinct().ToList();
            var sectionIds = orderData.SelectMany(f => f.Sections.Select(ss => ss.FoodItemSectionId)).Distinct().ToList();
            // Options are flattened across every section of every line. For example, two lines
            // that both chose option 7 yield the single id 7.
            var optionIds = orderData.SelectMany(f => f.Sections.SelectMany(ss => ss.Options.Select(so => so.FoodItemSectionOptionId))).Distinct().ToList();

            // Queries for food items, size variants, sections, and options
            var foodItems = await _context.FoodItems
                .Include(f => f.FoodItem_Images)
                .AsNoTracking()
                .Where(f => foodItemIds.Contains(f.Id))
                .Select(f => new
                {
                    f.Id,
                    f.Name,
                    f.Discount,
                    f.DiscountType,
                    f.GstTaxPercentage,
                    Image = f.FoodItem_Images.FirstOrDefault(img => !String.IsNullOrEmpty(img.Path)) != null
                        ? _objectStorageService.GetObject((f.FoodItem_Images.First(img => !String.IsNullOrEmpty(img.Path)).Path), 30)
                        : ""
                })
                .ToDictionaryAsync(f => f.Id, cancellationToken);

            // Keying by Id lets each order line be resolved by lookup instead of a query per line.
            var sizeVariants = await _context.SizeVariants
                .AsNoTracking()
                .Where(sv => sizeVariantIds.Contains(sv.Id))
                .Select(sv => new
                {
                    sv.Id,
                    sv.Name,
                    sv.Amount,
                    sv.FoodItemId
                })
                .ToDictionaryAsync(sv => sv.Id, cancellationToken);

            var sections = await _context.FoodItemSections
                .AsNoTracking()
                .Where(sec => sectionIds.Contains(sec.Id))
                .Select(sv => new
                {
                    sv.Id,
                    sv.Title,
                    sv.HasPrice,
                    sv.SectionType,
                    sv.IsRequired,
                    sv.FoodItemId
                })
                .ToDictionaryAsync(sec => sec.Id, cancellationToken);

            var options = await _context.FoodItemSectionOptions
                .AsNoTracking()
                .Where(opt => optionIds.Contains(opt.Id))
                .Select(opt => new
                {
                    opt.Id,
                    opt.Title,
                    opt.Amount,
                    opt.FoodItemSectionId
                })
                .ToDictionaryAsync(opt => opt.Id, cancellationToken);


            // Null results are removed, so lines that fail processing do not appear in the reorder
            // view.
            var orderFoodItems = orderData
    .Select(item => ProcessOrderItemOptimized(item, foodItems, sizeVariants, sections, options))
    .Where(item => item!=null)
    .ToList();
            // The kitchen id is read from the first order line only.
            var result = new ReOrderViewModel
            {
                KitchenId = orderData.First().KitchenId,
                OrderFoodItems = orderFoodItems
            };

            return result;
        }
    }
}
