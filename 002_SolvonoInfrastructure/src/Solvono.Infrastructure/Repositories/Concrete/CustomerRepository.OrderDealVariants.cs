/*
 * Builds the variant details for a deal. It first reads the deal's size variant ids from
 * DealFoods, then loads those size variants with their food item's name, discount, tax, amount and
 * image paths. The two queries run in that order because the second filters by the ids from the
 * first, and a deal with no foods yields null.
 */
using Google.Api.Gax.ResourceNames;
using Google.Apis.Auth;
using Google.Apis.Storage.v1.Data;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Enums;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<Customer>, ICustomerRepository
    {
        public async Task<List<DealVariantDetailsViewModel>?> GetOrderDealFoodsVariantDeatailAsync(Guid DealId, CancellationToken cancellationToken)
        {
            // Fetch the list of SizeVariantIds
            var sizeVariantIds = await _context.DealFoods
                .Where(df => df.DealId == DealId)
                .Select(df => df.FoodSizeVariantId)
                .ToListAsync();

            // Null, not an empty list, signals a deal with no DealFoods rows, so callers must
            // check for null.
            if (sizeVariantIds == null || !sizeVariantIds.Any())
                return null;

            // The query runs over SizeVariants, so a variant id listed twice for the deal still
            // gives one row. Contains over the id list is translated by EF Core into an IN filter.
            var variantsQuery = _context.SizeVariants
                .Where(s => sizeVariantIds.Contains(s.Id))
                .Select(s => new DealVariantDetailsViewModel
                {
                    FoodItemId = s.FoodItemId,
                    FoodName = s.FoodItem.Name,

                    DiscountType = s.FoodItem.DiscountType,
                    Discount = s.FoodItem.Discount,
                    GstTaxPercentage = s.FoodItem.GstTaxPercentage,

                    SizeVariantId = s.Id,
                    SizeVariantName = s.Name,

                    // Skip images that are already used by order food items
                    Images = s.FoodItem.FoodItem_Images.Any()
                        ? s.FoodItem.FoodItem_Images
                            .Where(img => !_context.OrderFoodItemImages
                                .Any(fi => fi.FoodItemId == img.FoodItemId && fi.Path == img.Path))
                            .Select(img => new VariantDetailsImagesViewModel
                            {
                                Image = img.Path,
                            })
                            .ToList()
                        : new List<VariantDetailsImagesViewModel>(),

                    Amount = s.Amount
                });

            // The query only executes here. If no listed id matches a size variant, the result is
            // an empty list rather than null.
            var variants = await variantsQuery.ToListAsync(cancellationToken);

            return variants;
        }

    }
}
