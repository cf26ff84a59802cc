using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Order;
#if OTHER_PROGRAM // the revenue rows GetKitchenRevenueData makes
using Solvono.DataObject.DTOs.SuperAdmin.Dashboard;
#endif
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        public async Task<(List<KitchenDetailDto>, int TotalRecords)> GetAllKitchenPaginated(PaginationFilter validFilter, bool asNoTracking, System.Linq.Expressions.Expression<Func<Kitchen, bool>>? queryFilter, Func<IQueryable<Kitchen>, IOrderedQueryable<Kitchen>>? orderBy, CancellationToken cancellationToken)
        {
            IQueryable<Kitchen> query = _context.Kitchens
                .ApplyTracking(asNoTracking)
                .Include(k => k.User)
                .Include(k => k.Orders);

            // Apply query filter if provided
            if (queryFilter != null)
 query = query.Where(queryFilter);
            else
 query = query.Where(k => true);
            // Apply ordering if provided
            query = orderBy != null ? orderBy(query) : query.OrderByDescending(k => k.CreatedAt);

            // Get total records count
            int totalRecords = await query.CountAsync(cancellationToken);

            if (totalRecords == 0)
                return (new List<KitchenDetailDto>(), totalRecords);

            // Apply pagination
            var pagedKitchens = await query
                .ApplyPagination(validFilter)
                .Select(k => new KitchenDetailDto // Project to DTO directly in the query
                {
                    Id = k.Id,
                    KitchenName = k.Name,
                    OwnerName = k.User.Name,
                    SolvonoNum = k.User.SolvonoNumber,
                    License = k.License,
                    PhoneNumber = k.PhoneNumber,
                    CreatedAt = k.CreatedAt,
                    UpdatedAt = k.UpdatedAt,
                    LongitudeLatitude = k.LongitudeLatitude,
                    Address = k.Address,
                    City = k.City,
                    State = k.State,
                    Country = k.Country,
                    Biography = k.Biography,
                    AdditionalNotes = k.AdditionalNotes,
                    Language = k.Language,
                    Email = k.User.Email,
                    BlockReason = k.BlockReason != null ? k.BlockReason : null,
                    ApprovalReason = k.ApprovalReason != null ? k.ApprovalReason : null,
                    Commission = k.Commisiion,
                    Status = k.User.Status,
                    TotalOrders = k.Orders != null ? k.Orders.Count() : 0,
                    Revenue = k.Orders != null ? k.Orders.Sum(o => o.GrandTotal).ToString("N0") : ""
                })
                .ToListAsync(cancellationToken);

            // Return filtered data and filtered records
            return (pagedKitchens, totalRecords);
        }

#if OTHER_PROGRAM // another program's: revenue by weekday from wallet transactions and orders of shop users with cake items; called by nothing
        public async Task<List<DashboarRevenue>> GetKitchenRevenueData(DateTime? startDate, DateTime? endDate, CancellationToken cancellationToken)
        {
            // Fetch transactions with valid orders without using navigation property filtering
            var transactionsQuery = _context.WalletTransactions
                .AsNoTracking()
                .Join(
                _context.Orders.AsNoTracking(),
                                    wt => (Guid?)wt.OrderId,
                                    o => (Guid?)o.Id,
                                    (wt, o) => new
                                    {
                                        KitchenId = o.KitchenId,
                                        TransactionDate = wt.TransactionDate,
                                        Amount = wt.Amount
                                    });

            if (startDate.HasValue)
                transactionsQuery = transactionsQuery.Where(wt => wt.TransactionDate >= startDate.Value);

            if (endDate.HasValue)
                transactionsQuery = transactionsQuery.Where(wt => wt.TransactionDate <= endDate.Value);

            var transactionsWithOrders = await transactionsQuery.ToListAsync(cancellationToken);

            var transactionsGroupedByKitchen = transactionsWithOrders
                .GroupBy(wt => wt.KitchenId)
                .ToDictionary(
                    g => g.Key,
                    g =>
                    {
                        // Initialize a dictionary with all days of the week set to 0
                        var daysProgress = Enum.GetValues(typeof(DayOfWeek))
                            .Cast<DayOfWeek>()
                            .ToDictionary(
                                day => day.ToString(),
                                day => new DashboarRevenue { DaysOfWeeks = day.ToString(), Progress = 0 });

                        // Update progress for days with transactions
                        foreach (var transactionGroup in g.GroupBy(wt => wt.TransactionDate.DayOfWeek))
                        {
                            daysProgress[transactionGroup.Key.ToString()].Progress = transactionGroup.Sum(wt => wt.Amount);
                        }

                        // Return a list of daily progress for this kitchen
                        return daysProgress.Values.ToList();
                    });

            // Combine into the final flattened list
            var totalRevenueByDay = transactionsGroupedByKitchen
                .SelectMany(kv => kv.Value)
                .ToList();

            return totalRevenueByDay;
        }


        public async Task<(List<DashboardNewOrActiveOrdersViewModel> OrdersList, int TotalRecords)> GetActiveOrCreatedOrders(
    System.Linq.Expressions.Expression<Func<Order, bool>>? queryFilter,
    bool asNoTracking,
    PaginationFilter validFilter,
    Func<IQueryable<Order>, IOrderedQueryable<Order>>? orderBy,
    CancellationToken cancellationToken)
        {
            IQueryable<Order> query = _context.Orders
                .ApplyTracking(asNoTracking)
                .Include(o => o.Kitchen)
                .Include(o => o.ShopUser);

            // Filter for active or created orders
            query = query.Where(o => o.Status == DataObject.Enums.OrderStatus.active
                                 || o.Status == DataObject.Enums.OrderStatus.created);

            // Apply custom query filter if provided
            if (queryFilter != null)
 query = query.Where(queryFilter);
            else
 query = query.Where(o => true);
            // Apply ordering if provided
            query = orderBy != null ? orderBy(query) : query.OrderByDescending(o => o.CreatedAt);

            // Get total record count
            int totalRecords = await query.CountAsync(cancellationToken);

            if (totalRecords == 0)
                return (new List<DashboardNewOrActiveOrdersViewModel>(), totalRecords);

            // Apply pagination
            var orders = await query.ApplyPagination(validFilter)
                .Select(o => new DashboardNewOrActiveOrdersViewModel
                {
                    Id = o.ActualShopId.ToString(),
                    OrderName = o.OrderItems.OrderBy(oi => oi.DateTime).FirstOrDefault().FoodItemName,
                    ShopUser = new UserViewModel
                    {
                            Id = o.ShopUser.Id,
                            Name = o.ShopUser.Name,
                            Image = o.ShopUser.Image,
                            SolvonoNumber = o.ShopUser.SolvonoNumber,
                            Email = o.ShopUser.Email,
                            PhoneNumber = o.ShopUser.PhoneNumber,
                            Status = o.ShopUser.Status,
                            Address = o.ShopUser.Address,
                            Language = o.ShopUser.Language,
                            CreatedAt = o.ShopUser.CreatedAt
                    }, // Add ShopUser data
                    Kitchen = new KitchenViewModel
                    {
                            Id = o.Kitchen.Id,
                            KitchenName = o.Kitchen.Name,
                            PhoneNumber = o.Kitchen.PhoneNumber,
                            KitchenStatus = o.Status.ToString(),
                            License = o.Kitchen.License,
                            LongitudeLatitude = o.Kitchen.LongitudeLatitude,
                            Address = o.Kitchen.Address,
                            ProfileImage = o.Kitchen.ProfileImage,
                            City = o.Kitchen.City,
                            State = o.Kitchen.State,
                            Country = o.Kitchen.Country,
                            Biography = o.Kitchen.Biography,
                            CreatedAt = o.Kitchen.CreatedAt,
                            DeliveryMethod = o.Kitchen.DeliveryMethod,
                            EndTime = o.Kitchen.EndTime,
                            StartTime = o.Kitchen.StartTime,
                    }, // Add Kitchen data
                    ItemsCount = o.OrderItems.Count,
                    items = o.OrderItems
                    .OrderBy(oi => oi.DateTime)
                    .Select(oi => new OrderItemViewModel
                    {
                        Id = oi.Id,
                        FoodItemId = oi.FoodItemId,
                        FoodItemName = oi.FoodItemName,
                        KitchenId = o.KitchenId,
                        Image = oi.Image,
                        Price = oi.Price,
                        Qty = oi.Qty,
                        Cakereason = oi.Cakereason,
                        Sweetness = oi.Sweetness,
                        Toppings = oi.Toppings,
                        Spiciness = oi.Spiciness,
                        FinalTotal = oi.FinalTotal,
                        CustomizeItems = oi.OrderCustomizedItems.Select(oci => new CustomizedItemViewModel
                        {
                            Id = oci.Id,
                            CustomizeItemId = oci.CustomizeItemId,
                            FoodItemId = oci.FoodItemId,
                            Title = oci.Title,
                            OrderItemId = oci.OrderItemId,
                            MultipleSelect = oci.MultipleSelect,
                            Compulsory = oci.Compulsory,
                            Variants = oci.OrderCustomizedVariants.Select(ocv => new CustomizedVariantViewModel
                            {
                                Id = ocv.Id,
                                VariantName = ocv.VariantName,
                                VariantPrice = ocv.VariantPrice,
                                Qty = ocv.Qty,
                                CustomizedVariantId = ocv.CustomizedVariantId,
                                CustItemId = ocv.CustItemId,
                                OrderCustomizedItemId = ocv.OrderCustomizedItemId
                            }).ToList()
                        }).ToList(),
                        Foodvariants = oi.OrderFoodVariants.Select(fv => new OrderFoodVariantViewModel
                        {
                            Id = fv.Id,
                            FoodVariantId = fv.FoodVariantId,
                            OrderItemId = fv.OrderItemId,
                            Qty = fv.Qty,
                            VariantName = fv.VariantName,
                            VariantPrice = fv.VariantPrice
                        }).ToList()
                    }).ToList() // Map OrderItems to OrderItemViewModel
                })
                .ToListAsync(cancellationToken);

            return (orders, totalRecords);
        }
#endif
    }
}
