/*
 * Handles food-item data access through the shared EF Core context: paged listing views, detailed
 * single-item views, image URLs, a service-fee lookup by nearest geofence, and staged writes. Both
 * listing methods follow one path: build an Include query, optionally disable tracking, apply the
 * filter, count, return early on zero, then order, project and page. Stored image paths become
 * returned URLs through the object storage service's GetObject with 30 as its second argument,
 * except in the two detail views, which return raw paths. Add, status, stock and remove methods
 * only stage changes on the context, so a caller has to save changes for them to persist.
 */
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Deal;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Solvono.Shared.Helpers.CoordinatesHelper;
using Microsoft.EntityFrameworkCore;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    /// <summary>
    /// Extends the generic repository with food-specific queries that project straight into view
    /// models instead of returning entities.
    /// </summary>
    public class FoodRepository(ApplicationDbContext context, IObjectStorageService objectStorageService) : GenericRepository<FoodItem>(context), IFoodRepository
    {
        /// <summary>
        /// The same context instance handed to the generic base, so work staged here and by base
        /// methods shares one change tracker.
        /// </summary>
        private readonly ApplicationDbContext _context = context;
        private readonly IObjectStorageService _objectStorageService = objectStorageService;

        /// <summary>
        /// Returns one page of popular-food views plus the total match count before paging. Price
        /// is the lowest size-variant Amount, or 0 when the food has none. RatedByUsers and Rating
        /// are always 0 here. IsFavourite is true when any favourite row points at the food.
        /// </summary>
        public async Task<(List<PopularFoodsViewModel>, int)> GetTopFoodsAsync(
            System.Linq.Expressions.Expression<Func<FoodItem, bool>>? queryFilter,
            Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>>? orderBy,
            PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var fatchData = _context.FoodItems
            .Include(f => f.FoodItem_Images)
            .Include(f => f.Category).ThenInclude(c => c.Kitchen)
            .Include(f => f.SizeVariants)
            .AsQueryable();

            // No-tracking is the default because the results are read-only projections.
            if (asNoTracking)
                fatchData = fatchData.AsNoTracking();

            if (queryFilter != null)
                fatchData = fatchData.Where(queryFilter);

            // The count runs after filtering but before ordering and paging, so totalItem covers
            // every match. Example: 45 matches with PageSize 10 gives totalItem 45 and at most 10
            // rows.
            var totalItem = await fatchData.CountAsync(cancellationToken);
            // Zero matches skip the projection query entirely and return an empty list with total
            // 0.
            if (totalItem == 0)
                return (new List<PopularFoodsViewModel>(), 0);

            // Without an orderBy, Skip and Take page over whatever order the database returns, so
            // pages may not be stable across calls.
            if (orderBy != null)
                fatchData = orderBy(fatchData);

            // Image is the URL for the first image with a non-empty path, or an empty string.
            // Paging example: PageNumber 3 and PageSize 10 give Skip 20 and Take 10, so rows 21 to
            // 30.
            var data = await fatchData.Select(f => new PopularFoodsViewModel
            {
                Id = f.Id,
                Name = f.Name,
                Description = f.Description,
                Image = f.FoodItem_Images.Any(s => !string.IsNullOrEmpty(s.Path)) ? f.FoodItem_Images.Where(s => !string.IsNullOrEmpty(s.Path))
                          .Select(img => _objectStorageService.GetObject(img.Path, 30))
                          .FirstOrDefault() ?? "" : "",
                Price = f.SizeVariants.Any() ? f.SizeVariants.OrderBy(sz => sz.Amount).FirstOrDefault().Amount : 0,
                Coordinates = f.Category.Kitchen.LongitudeLatitude,
                RatedByUsers = 0,
                Rating = 0,
                MenuType = f.MenuType,
                IsFavourite = _context.FavouriteFoods.Any(fav => fav.FoodItemId == f.Id)
            }).Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
              .Take(validFilter.PageSize).ToListAsync(cancellationToken);

            return new(data, totalItem);
        }

        /// <summary>
        /// Uses the same filter, count, order and page pipeline as GetTopFoodsAsync. The projection
        /// carries GST and every size variant (id, name, amount), so a deal can be built from any
        /// size.
        /// </summary>
        public async Task<(List<FoodsForDealViewModel>, int)> FoodsForDealAsync(
            System.Linq.Expressions.Expression<Func<FoodItem, bool>>? queryFilter,
            Func<IQueryable<FoodItem>, IOrderedQueryable<FoodItem>>? orderBy,
            PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            var fatchData = _context.FoodItems
            .Include(f => f.FoodItem_Images)
            .Include(f => f.Category).ThenInclude(c => c.Kitchen)
            .Include(f => f.SizeVariants)
            .AsQueryable();

            if (asNoTracking)
                fatchData = fatchData.AsNoTracking();

            if (queryFilter != null)
                fatchData = fatchData.Where(queryFilter);

            var totalItem = await fatchData.CountAsync(cancellationToken);
            if (totalItem == 0)
                return (new List<FoodsForDealViewModel>(), 0);

            if (orderBy != null)
                fatchData = orderBy(fatchData);

            // Unlike the popular-foods view, no price is picked here; all variants are listed
            // unordered.
            var data = await fatchData.Select(f => new FoodsForDealViewModel
            {
                Id = f.Id,
                Name = f.Name,
                Image = f.FoodItem_Images.Any(s => !string.IsNullOrEmpty(s.Path)) ? f.FoodItem_Images.Where(s => !string.IsNullOrEmpty(s.Path))
                          .Select(img => _objectStorageService.GetObject(img.Path, 30))
                          .FirstOrDefault() ?? "" : "",
                Description = f.Description,
                GstTaxPercentage = f.GstTaxPercentage,
                SizeVariants = f.SizeVariants.Select(sv => new DealFoodSizeVariantViewModel
                {
                    Id = sv.Id,
                    Name = sv.Name,
                    Amount = sv.Amount
                }).ToList()
            }).Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
              .Take(validFilter.PageSize).ToListAsync(cancellationToken);

            return new(data, totalItem);
        }

        /// <summary>
        /// Loads one food with sections, options, images, size variants and category. When no food
        /// has that id, FirstOrDefaultAsync yields null despite the non-nullable return type.
        /// </summary>
        public async Task<FoodDetailsOrderedStatusViewModel> GetFoodItemWithDetailsOrderedStatusAsync(Guid foodId, CancellationToken cancellationToken)
        {
            var query = _context.FoodItems
                .Include(f => f.FoodItemSections).ThenInclude(f => f.FoodItemSectionOptions)
                .Include(f => f.FoodItem_Images)
                .Include(f => f.SizeVariants)
                .Include(f => f.Category).ThenInclude(fs => fs.Kitchen).Where(f => f.Id == foodId);

            // Images holds raw stored paths, not storage URLs, and is an empty list when none are
            // non-empty. HasOrdered on each size variant is true when any order line references
            // that variant's id.
            return await query.Select(f => new FoodDetailsOrderedStatusViewModel()
            {
                Id = f.Id,
                menuType = f.MenuType,
                Name = f.Name,
                categories = new CategoriesViewModel()
                {
                    Id = f.CategoryId,
                    Name = f.Category.Name,
                },
                Ingredients = f.Ingredients,
                Description = f.Description,
                GstTaxPercentage = f.GstTaxPercentage,
                discountType = f.DiscountType,
                Discount = f.Discount,
                itemAvailability = f.ItemAvailability,
                status = f.Status,
                Is_OutofStock = f.Is_OutofStock,
                Is_FreeDelivery = f.Is_FreeDelivery,
                Keywords = f.Keywords,
                foodItemSections = f.FoodItemSections.Select(sec => new FoodItemSectionViewModel()
                {
                    Id = sec.Id,
                    Title = sec.Title,
                    sectionType = sec.SectionType,
                    HasPrice = sec.HasPrice,
                    IsRequired = sec.IsRequired,
                    foodItemSectionOptions = sec.FoodItemSectionOptions.Select(opt => new FoodItemSectionOptionViewModel()
                    {
                        Id = opt.Id,
                        Title = opt.Title,
                        Amount = opt.Amount
                    }).ToList()
                }).ToList(),
                Images = f.FoodItem_Images.Any(s => !string.IsNullOrEmpty(s.Path)) ? f.FoodItem_Images.Where(s => !string.IsNullOrEmpty(s.Path)).Select(i => i.Path).ToList() : new List<string>(),
                foodSizeVariants = f.SizeVariants.Any() ? f.SizeVariants.Select(sv => new FoodSizeVariantOrderedStatusViewModel
                {
                    Id = sv.Id,
                    Name = sv.Name,
                    Amount = sv.Amount,
                    HasOrdered = _context.OrderFoodItems.Any(of => of.SizeVariantId == sv.Id)
                }).ToList() : new List<FoodSizeVariantOrderedStatusViewModel>()
            }).FirstOrDefaultAsync(cancellationToken);
        }
        /// <summary>
        /// Stages the new food and any new keyword rows together so a single save persists both. A
        /// null or empty keyword list skips the keyword insert.
        /// </summary>
        public async Task AddFoodKeywordAsync(FoodItem foodItem, List<Keyword>? newKeywords, CancellationToken cancellationToken)
        {
            await _context.FoodItems.AddAsync(foodItem, cancellationToken);
            if (newKeywords != null && newKeywords.Count > 0)
                await _context.Keywords.AddRangeAsync(newKeywords, cancellationToken);
        }
        /// <summary>
        /// Loads the tracked food, sets its status and stamps UpdatedAt in UTC. Returns false
        /// without changes when the id is unknown, true once the update is staged.
        /// </summary>
        public async Task<bool> ItemActiveInactiveAsync(Guid Id, GlobalEnums.Status status, CancellationToken cancellationToken)
        {
            var fetchData = await _context.FoodItems.FirstOrDefaultAsync(f => f.Id == Id, cancellationToken);
            if (fetchData == null)
                return false;
            fetchData.Status = status;
            fetchData.UpdatedAt = DateTime.UtcNow;
            _context.FoodItems.Update(fetchData);
            return true;
        }
        /// <summary>
        /// Same load-and-stage pattern as the status change, but only the out-of-stock flag changes
        /// and UpdatedAt is left untouched.
        /// </summary>
        public async Task<bool> ItemOutOfStockAsync(Guid Id, bool status, CancellationToken cancellationToken)
        {
            var fetchData = await _context.FoodItems.FirstOrDefaultAsync(f => f.Id == Id, cancellationToken);
            if (fetchData == null)
                return false;
            fetchData.Is_OutofStock = status;
            _context.FoodItems.Update(fetchData);
            return true;
        }
        /// <summary>
        /// Customer-facing detail view: besides the editable fields it adds kitchen id, name,
        /// coordinates, delivery type and dine-in. Returns null when no food matches.
        /// </summary>
        public async Task<FoodDetailsViewModel> GetFoodItemWithDetailsAsync(Guid foodId, CancellationToken cancellationToken)
        {
            var query = _context.FoodItems.AsNoTracking()
                .Include(f => f.FoodItemSections).ThenInclude(f => f.FoodItemSectionOptions)
                .Include(f => f.FoodItem_Images)
                .Include(f => f.SizeVariants)
                .Include(f => f.Category).ThenInclude(fs => fs.Kitchen).Where(f => f.Id == foodId);

            // Charges is the lowest size-variant Amount. Images is null, not an empty list, when
            // no image has a path. Sizes are an empty list when there are none.
            return await query.Select(f => new FoodDetailsViewModel()
            {
                Id = f.Id,
                KitchenId = f.Category.KitchenId,
                KitchenName = f.Category.Kitchen.Name,
                KitchenLatLng = f.Category.Kitchen.LongitudeLatitude,
                DeliveryType = f.Category.Kitchen.DeliveryType,
                DineIn = f.Category.Kitchen.DineIn,
                menuType = f.MenuType,
                Name = f.Name,
                GstTaxPercentage = f.GstTaxPercentage,
                categories = new CategoriesViewModel()
                {
                    Id = f.CategoryId,
                    Name = f.Category.Name,
                },
                Ingredients = f.Ingredients,
                Description = f.Description,
                Charges = f.SizeVariants != null ? f.SizeVariants.OrderBy(x => x.Amount).Select(x => x.Amount).FirstOrDefault() : null,
                discountType = f.DiscountType,
                Discount = f.Discount,
                itemAvailability = f.ItemAvailability,
                status = f.Status,
                Is_OutofStock = f.Is_OutofStock,
                Is_FreeDelivery = f.Is_FreeDelivery,
                Keywords = f.Keywords,
                foodItemSections = f.FoodItemSections.Select(sec => new FoodItemSectionViewModel()
                {
                    Id = sec.Id,
                    Title = sec.Title,
                    sectionType = sec.SectionType,
                    HasPrice = sec.HasPrice,
                    IsRequired = sec.IsRequired,
                    foodItemSectionOptions = sec.FoodItemSectionOptions.Select(opt => new FoodItemSectionOptionViewModel()
                    {
                        Id = opt.Id,
                        Title = opt.Title,
                        Amount = opt.Amount
                    }).ToList()
                }).ToList(),
                Images = f.FoodItem_Images.Any(s => !string.IsNullOrEmpty(s.Path)) ? f.FoodItem_Images.Where(s => !string.IsNullOrEmpty(s.Path)).Select(i => i.Path).ToList() : null,
                foodSizeVariants = f.SizeVariants.Any() ? f.SizeVariants.Select(sv => new FoodSizeVariantViewModel
                {
                    Id = sv.Id,
                    Name = sv.Name,
                    Amount = sv.Amount,
                }).ToList() : new List<FoodSizeVariantViewModel>()
            }).FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Picks the service-fee commission of the active geofence whose centre is nearest the
        /// kitchen. Returns 0 when the kitchen or its coordinates are missing, or when no active
        /// geofence has points.
        /// </summary>
        public async Task<decimal> GetKitchenServiceFeesOnlyAsync(Guid KitchenId, CancellationToken cancellationToken = default)
        {
            var serviceFee = 0m;
            var kitchenLatitudeLongitudeString = await _context.Kitchens.Where(k => k.Id == KitchenId)
                .Select(k => k.LongitudeLatitude).FirstOrDefaultAsync(cancellationToken);

            if (string.IsNullOrEmpty(kitchenLatitudeLongitudeString))
                return serviceFee;

            // The first comma-separated value is read as latitude and the second as longitude. A
            // string without a comma or with a non-numeric part makes the index or Parse throw.
            var kitchenCoordinates = kitchenLatitudeLongitudeString.Trim().Split(',');
            var kitchenLatitude = double.Parse(kitchenCoordinates[0]);
            var kitchenLongitude = double.Parse(kitchenCoordinates[1]);

            // Active geofences with at least one point are loaded into memory, because the
            // averaging and Haversine distance run in C#, not in SQL.
            var nearestGeofence = (await _context.Geofences.Include(g => g.Coordinates).Where(g => g.Status == GlobalEnums.Status.Active && g.Coordinates.Any()).ToListAsync(cancellationToken)).Select(geofence =>
            {
                // A geofence's centre is the plain mean of its vertices. Example: points (10, 20)
                // and (12, 22) give a centre of (11, 21), which is then measured against the
                // kitchen.
                var avgLatitude = geofence.Coordinates.Average(c => c.Lattitude);
                var avgLongitude = geofence.Coordinates.Average(c => c.Longitude);
                return new
                {
                    GeofenceServiceFeeCommission = geofence.ServiceFeeCommission,
                    Distance = ZoneVerifyHelper.HaversineDistance(kitchenLatitude, kitchenLongitude, avgLatitude, avgLongitude)
                };
            }).OrderBy(x => x.Distance).FirstOrDefault();
            // Among ties in distance, OrderBy keeps the first geofence in the loaded order.
            if (nearestGeofence != null)
            {
                serviceFee = nearestGeofence.GeofenceServiceFeeCommission;
            }
            return serviceFee;
        }

        /// <summary>
        /// Returns one entry per image row of the food with its id. Rows with an empty path still
        /// appear, with an empty-string Image.
        /// </summary>
        public async Task<List<FoodImagesViewModel>> GetFoodImagesAsync(Guid foodItemId, CancellationToken cancellationToken)
        {
            var query = _context.FoodItem_Images.AsNoTracking()
            .Where(f => f.FoodItemId == foodItemId).Select(img => new FoodImagesViewModel
            {
                Id = img.Id,
                Image = !string.IsNullOrEmpty(img.Path) ? _objectStorageService.GetObject(img.Path, 30) : ""
            });
            // This count runs as a separate synchronous query before the list query. Both branches
            // yield an empty list when there are no rows.
            if (query.Count() == 0)
                return new();
            return await query.ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Returns the URL for one image of the food with a non-empty path, or null when it has
        /// none. No ordering is applied, so which image comes back is up to the database.
        /// </summary>
        public async Task<string?> GetFoodsOneImageAsync(Guid foodItemId, CancellationToken cancellationToken)
        {
            var query = _context.FoodItem_Images.AsNoTracking()
                .Where(f => f.FoodItemId == foodItemId && !string.IsNullOrEmpty(f.Path))
                .Select(img => _objectStorageService.GetObject(img.Path, 30));
            
            return await query.FirstOrDefaultAsync();
        }
        /// <summary>
        /// Synchronously stages deletion of the food and its dependents: options of its sections,
        /// the sections, images and size variants. It returns the stored paths of the removed image
        /// rows, so the caller can delete the matching stored objects.
        /// </summary>
        public string[] RemoveFoodItem(Guid foodId)
        {
            // Section ids are gathered first because options are linked to sections, not directly
            // to the food.
            var sectionIds = _context.FoodItemSections.Where(f => f.FoodItemId == foodId).Select(f => f.Id).ToArray();

            var optionsToDelete = _context.FoodItemSectionOptions.Where(opt => sectionIds.Contains(opt.FoodItemSectionId)).ToArray();
            _context.FoodItemSectionOptions.RemoveRange(optionsToDelete);

            var sectionsToDelete = _context.FoodItemSections.Where(sec => sectionIds.Contains(sec.Id)).ToArray();
            _context.FoodItemSections.RemoveRange(sectionsToDelete);

            var imagesToDelete = _context.FoodItem_Images.Where(img => img.FoodItemId == foodId).ToArray();
            _context.FoodItem_Images.RemoveRange(imagesToDelete);

            var sizesToDelete = _context.SizeVariants.Where(sv => sv.FoodItemId == foodId).ToArray();
            _context.SizeVariants.RemoveRange(sizesToDelete);

            // Find checks already-tracked entities before querying. If the food does not exist,
            // the dependent rows are still staged for removal and their image paths still
            // returned.
            var food = _context.FoodItems.Find(foodId);
            if (food != null)
            {
                _context.FoodItems.Remove(food);
            }
            return imagesToDelete.Select(i => i.Path).ToArray();
        }
        public Task<bool> GetHasOrderAsync(Guid Id, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }
    }
}
