/*
 * Read-only queries over riders, rider complaints and orders that feed admin rider listings and
 * dashboard rankings. Every query starts from the shared _context, applies optional search and
 * filters, counts where a total is returned, then sorts, pages or limits, and projects into view
 * models or DTOs. Paged methods count after filtering but before Skip/Take, so the total covers
 * all matching rows rather than one page. The two top-five methods aggregate with GroupBy in the
 * database and then look up or join rider and user names.
 */
using Solvono.DataObject.DTOs.Customer.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Rider;
using Solvono.DataObject.DTOs.SuperAdmin.Report;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enums;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        /// <summary>
        /// Returns one page of riders together with the count of all riders that match the same
        /// search and filters, so a caller can show page links.
        /// </summary>
        public async Task<(List<RiderViewModel> Data, int TotalCount)> GetPaginatedRidersAsync(RiderQueryDto query, CancellationToken cancellationToken)
        {
            // When IsInvited is false the referral condition is always true and every rider
            // passes; when it is true only riders whose RefferalId equals CurrentUserId remain.
            var ridersQuery = _context.Riders
                .Include(r => r.User)
                .Where(r => !query.IsInvited || r.RefferalId == query.CurrentUserId)
                .AsNoTracking();

            // ====================== SEARCH ======================
            if (!string.IsNullOrWhiteSpace(query.Search))
            {
                // Matches the search text anywhere in the rider's user name or phone number.
                ridersQuery = ridersQuery.Where(r =>
                    r.User.Name.Contains(query.Search) ||
                    r.User.PhoneNumber.Contains(query.Search));
            }

            // ====================== FILTERS ======================
            if (query.Status.HasValue)
            {
                // Asking for Pending also returns Incomplete riders, so both states appear
                // together in one pending list; every other status is matched exactly.
                if (query.Status == RiderStatusEnum.Pending)
                    ridersQuery = ridersQuery.Where(r => r.Status == RiderStatusEnum.Pending || r.Status == RiderStatusEnum.Incomplete);
                else
                    ridersQuery = ridersQuery.Where(r => r.Status == query.Status);
            }

            // Both date bounds are inclusive and independent, so setting only one leaves the range
            // open on the other side.
            if (query.JoinDateFrom.HasValue)
                ridersQuery = ridersQuery.Where(r => r.JoinDate >= query.JoinDateFrom.Value);

            // Applied after the From bound, so setting both narrows the range to the dates between
            // them.
            if (query.JoinDateTo.HasValue)
                ridersQuery = ridersQuery.Where(r => r.JoinDate <= query.JoinDateTo.Value);

            // ====================== SORTING ======================
            ridersQuery = query.SortBy switch
            {
                RiderSortBy.TotalDeliveriesAsc => ridersQuery.OrderBy(r => r.CompletedOrders),
                RiderSortBy.TotalDeliveriesDesc => ridersQuery.OrderByDescending(r => r.CompletedOrders),
                RiderSortBy.JoinDateAsc => ridersQuery.OrderBy(r => r.JoinDate),
                RiderSortBy.JoinDateDesc => ridersQuery.OrderByDescending(r => r.JoinDate),
                RiderSortBy.NameAsc => ridersQuery.OrderBy(r => r.User.Name),
                RiderSortBy.NameDesc => ridersQuery.OrderByDescending(r => r.User.Name),
                _ => ridersQuery.OrderByDescending(r => r.CreatedAt)
            };

            // ====================== COUNT ======================
            var totalCount = await ridersQuery.CountAsync(cancellationToken);

            // ====================== PAGINATION ======================
            var skip = (query.Page - 1) * query.PageSize;
            // Skip is (Page - 1) * PageSize, so Page 3 with PageSize 20 skips 40 rows and returns
            // rows 41 to 60 in the chosen order. Page numbering therefore starts at 1.
            var riders = await ridersQuery
                .Select(r => new RiderViewModel
                {
                    Id = r.Id,
                    RiderId = r.RiderId!,
                    Name = r.User.Name,
                    PhoneNumber = r.User.PhoneNumber,
                    Rating = r.Rating,
                    CompletedOrders = r.CompletedOrders,
                    CancelledOrders = r.CancelledOrders,
                    CompletionRate = r.CompletionRate,
                    Status = r.Status,
                    IsOnline = r.IsOnline,
                    IsOrderAccepted = r.IsOrderAccepted,
                    IsValidate = r.IsValidate,
                    JoinDate = r.JoinDate,
                    RefferalId = r.RefferalId
                    
                })
                .Skip(skip)
                .Take(query.PageSize)
                .ToListAsync(cancellationToken);

            // The count is taken from the same filtered query before paging, so it stays the same
            // across pages of one search.
            return (riders, totalCount);
        }
        /// <summary>
        /// Ranks riders by a count of their orders chosen by FilterType and returns at most TopN
        /// riders, plus the number of riders that match the search.
        /// </summary>
        public async Task<(List<Rider> Data, int TotalCount)> GetTopRidersByDeliveriesAsync(SolvonoAdminDashboardQuery model, CancellationToken cancellationToken)
        {
            // User is not included here, but the search filter can still read r.User because
            // navigation use inside Where is translated into the SQL query.
            var query = _context.Riders
                .AsNoTracking()
                .AsQueryable();

            // ====================== SEARCH ======================
            if (!string.IsNullOrWhiteSpace(model.Search))
            {
                // The lowered and trimmed value is written back into model.Search, so the caller's
                // object holds the normalized text after this call.
                model.Search = model.Search.ToLower().Trim();
                // The name is lowered before matching so the lowered search text can match it; the
                // phone number is compared as stored.
                query = query.Where(r =>
                    r.User.Name.ToLower().Contains(model.Search) ||
                    r.User.PhoneNumber.Contains(model.Search)
                );
            }
            // ====================== COUNT ======================
            var totalCount = await query.CountAsync(cancellationToken);

            // ====================== FILTERS ======================
            if (model.FilterType.HasValue)
            {
                // Every branch only sets the sort order; none of them removes riders, which is why
                // the count can be taken before this step.
                switch (model.FilterType.Value)
                {
                    // Counts delivered orders whose creation date equals today's date, taken from
                    // the server's local clock.
                    case TopDeliveryFilter.TopDay:
                        query = query.OrderByDescending(r => r.Orders
                            .Where(o => o.CreatedAt.Date == DateTime.Now.Date && o.Status == OrderStatus.Delivered)
                            .Count());
                        break;

                    // The cutoff is read once when the query is built and sent as a value, so
                    // every rider is compared against the same instant.
                    case TopDeliveryFilter.TopWeek:
                        var weekAgo = DateTime.Now.AddDays(-7);
                        query = query.OrderByDescending(r => r.Orders
                            .Where(o => o.CreatedAt >= weekAgo && o.Status == OrderStatus.Delivered)
                            .Count());
                        break;

                    // AddMonths keeps the day of month, so on the 15th the window starts on the
                    // 15th of the previous month.
                    case TopDeliveryFilter.TopMonth:
                        var monthAgo = DateTime.Now.AddMonths(-1);
                        query = query.OrderByDescending(r => r.Orders
                            .Where(o => o.CreatedAt >= monthAgo && o.Status == OrderStatus.Delivered)
                            .Count());
                        break;
                    // Pending ranks by orders in the Accepted status, not by a pending order
                    // status.
                    case TopDeliveryFilter.Pending:
                        query = query.OrderByDescending(r => r.Orders
                            .Where(o => o.Status == OrderStatus.Accepted)
                            .Count());
                        break;
                    // Ranks riders by how many of their orders are in the Cancelled status.
                    case TopDeliveryFilter.Cancelled:
                        query = query.OrderByDescending(r => r.Orders
                            .Where(o => o.Status == OrderStatus.Cancelled)
                            .Count());
                        break;
                    // Any other filter value falls back to all-time delivered orders, the same
                    // order used when no filter is given.
                    default:
                        query = query.OrderByDescending(r => r.Orders
                            .Where(o => o.Status == OrderStatus.Delivered)
                            .Count());
                        break;
                }
            }
            else
            {
                // With no filter, riders are ranked by their all-time delivered order count.
                query = query.OrderByDescending(r => r.Orders
                    .Where(o => o.Status == OrderStatus.Delivered)
                    .Count());
            }

            // ====================== TAKE TOP N ======================
            query = query.Take(model.TopN); 

            // The projection builds new Rider objects with the stored statistics;
            // DeliveredOrdersCount always counts all-time delivered orders, whatever window was
            // used for ranking.
            var riders = await query.Select(r => new Rider
            {
                Id = r.Id,
                UserId = r.UserId,
                RiderId = r.RiderId,
                VehicleType = r.VehicleType,
                PlateNumber = r.PlateNumber,
                LicenseNumber = r.LicenseNumber,
                ProfilePicture = r.ProfilePicture,
                Status = r.Status,
                IsOnline = r.IsOnline,
                Rating = r.Rating,
                TotalOrders = r.TotalOrders,
                CompletedOrders = r.CompletedOrders,
                CancelledOrders = r.CancelledOrders,
                CompletionRate = r.CompletionRate,
                TotalEarnings = r.TotalEarnings,
                CurrentMonthEarnings = r.CurrentMonthEarnings,
                PendingEarnings = r.PendingEarnings,
                AvailableBalance = r.AvailableBalance,
                TotalComplaints = r.TotalComplaints,
                ValidatedComplaints = r.ValidatedComplaints,
                JoinDate = r.JoinDate,
                // COUNT of Delivered Orders
                DeliveredOrdersCount = r.Orders.Count(o => o.Status == OrderStatus.Delivered)
            }).ToListAsync(cancellationToken);

            // totalCount is the number of riders matching the search, not the number of rows
            // returned, which is at most TopN.
            return (riders, totalCount);
        }
        /// <summary>
        /// Returns complaints that have left the Pending status, newest first, with optional offset
        /// and limit and a total matching count.
        /// </summary>
        public async Task<(List<RiderComplaintViewModel> Data, int TotalCount)> GetPaginatedRiderComplaintsAsync(SolvonoAdminDashboardQuery query, CancellationToken cancellationToken)
        {
            // Pending complaints are excluded before any other step, so neither the count nor the
            // filters ever include them.
            var ridersQuery = _context.RiderComplaints
                .Include(x => x.Order)
                .Include(x => x.Rider)
                .Include(x => x.Rider.User)
                .Include(x => x.Customer)
                .Include(x => x.Customer.User)
                .Where(r => r.Status != ComplaintStatus.Pending)
                .AsNoTracking()
                .AsQueryable();

            // ====================== SEARCH ==========================
            if (!string.IsNullOrWhiteSpace(query.Search))
            {
                // The lowered and trimmed text replaces query.Search on the caller's object; only
                // the rider name is lowered before it is compared.
                query.Search = query.Search.ToLower().Trim();
                // A complaint matches if the text appears in the rider's name, phone number or
                // RiderId, or in the customer's name.
                ridersQuery = ridersQuery.Where(r =>
                    r.Rider.User.Name.ToLower().Contains(query.Search) ||
                    r.Rider.User.PhoneNumber.Contains(query.Search) ||
                    r.Rider.RiderId.Contains(query.Search) ||
                    r.Customer.User.Name.Contains(query.Search)
                );
            }

            // ====================== FILTERS ==========================
            if (query.FilterType.HasValue)
            {
                // Accepted maps to the Validated status and Rejected to Dismissed; other filter
                // values add no status condition.
                if (query.FilterType == ComplaintsFilter.Accepted)
                    ridersQuery = ridersQuery.Where(r => r.Status == ComplaintStatus.Validated);
                if (query.FilterType == ComplaintsFilter.Rejected)
                    ridersQuery = ridersQuery.Where(r => r.Status == ComplaintStatus.Dismissed);
            }

            // Both bounds compare the complaint's CreatedAt and are inclusive.
            if (query.From.HasValue)
                ridersQuery = ridersQuery.Where(r => r.CreatedAt >= query.From.Value);

            // Applied after the From bound, so setting both keeps only complaints created between
            // the two values.
            if (query.To.HasValue)
                ridersQuery = ridersQuery.Where(r => r.CreatedAt <= query.To.Value);

            // ====================== COUNT =============================
            var totalCount = await ridersQuery.CountAsync(cancellationToken);

            // ====================== PAGINATION ========================
            IQueryable<RiderComplaint> listQuery = ridersQuery.OrderByDescending(r => r.CreatedAt);

            // Skip and Take are optional and independent; leaving Take unset returns every
            // complaint after the offset.
            if (query.Skip.HasValue)
                listQuery = listQuery.Skip(query.Skip.Value);

            if (query.Take.HasValue)
                listQuery = listQuery.Take(query.Take.Value);

            // Names fall back to null when the customer, rider or their user is missing, and
            // Images is the evidence list's count or 0 when the list is null.
            var riders = await listQuery
                .AsNoTracking()
                .Select(r => new RiderComplaintViewModel
                {
                    Id = r.Id,
                    OrderId = r.OrderId,
                    CustomerName = r.Customer != null && r.Customer.User != null ? r.Customer.User.Name : null,
                    RiderName = r.Rider != null && r.Rider.User != null ? r.Rider.User.Name : null,
                    Type = r.Type,
                    CustomType = r.CustomType,
                    Description = r.Description,
                    EvidenceImages = r.EvidenceImages,
                    Compensation = r.Compensation,
                    Images = r.EvidenceImages != null ? r.EvidenceImages.Count : 0,
                    Status = r.Status,
                    CreatedAt = r.CreatedAt,
                    ResolvedAt = r.ResolvedAt,
                    RiderId=r.RiderId
                })
                .ToListAsync(cancellationToken);

            // The total is counted before ordering and paging, so it covers every complaint that
            // passes the filters.
            return (riders, totalCount);
        }

        /// <summary>
        /// Returns the five riders with the most complaints and each one's share, where the share
        /// is measured against the sum of those five counts only.
        /// </summary>
        public async Task<List<Top5RidersWithComplaintPercentageDto>> GetTop5RidersWithComplaintPercentageAsync(CancellationToken cancellationToken)
        {
            // Counts every complaint per rider, whatever its status, then keeps the five largest
            // groups.
            var complaintCounts = await _context.RiderComplaints
                .AsNoTracking()
                .GroupBy(c => c.RiderId)
                .Select(g => new
                {
                    RiderId = g.Key,
                    ComplaintCount = g.Count()
                })
                .OrderByDescending(g => g.ComplaintCount)
                .Take(5)
                .ToListAsync(cancellationToken);

            // Example: counts 6, 3 and 1 give a total of 10 and shares of 60, 30 and 10 percent,
            // so the shares of the returned riders add up to about 100.
            var totalComplaints = complaintCounts.Sum(c => c.ComplaintCount);
            // With no complaints at all, an empty list is returned before any rider lookup.
            if (totalComplaints == 0)
                return new();

            // Get rider IDs
            var riderIds = complaintCounts.Select(c => c.RiderId).ToList();

            // Fetch riders with User.Name
            var riders = await _context.Riders
                .AsNoTracking()
                .Include(r => r.User)
                .Where(r => riderIds.Contains(r.Id))
                .ToDictionaryAsync(r => r.Id, r => r.User.Name, cancellationToken);

            // Build final result
            var result = complaintCounts
                .Select(c => new Top5RidersWithComplaintPercentageDto
                {
                    Id = c.RiderId,
                    Name = riders.TryGetValue(c.RiderId, out var name) ? name : "Unknown Rider",
                    Complaint = c.ComplaintCount,
                    Percentage = Math.Round((decimal)c.ComplaintCount / totalComplaints * 100, 2)
                })
                .ToList();

            // Riders missing from the name lookup are still listed, named "Unknown Rider", in the
            // complaint-count order.
            return result;
        }
        /// <summary>
        /// Returns up to five riders ranked by the number of their orders in the Delivered status,
        /// with each rider's user name.
        /// </summary>
        public async Task<List<Top5RiderCountDto>> GetTop5RidersByOrderCountAsync(
        CancellationToken cancellationToken)
        {
            // The grouping, ordering and Take(5) stay a query here and run in the database as part
            // of the joined query below.
            var query = _context.Orders
                            .Where(o => o.Status == OrderStatus.Delivered)
                            .GroupBy(o => new { o.RiderId })
                            .Select(g => new
                            {
                                RiderId = g.Key.RiderId,
                                OrdersCount = g.Count()
                            })
                            .OrderByDescending(x => x.OrdersCount)
                            .Take(5);

            // The inner joins drop any group whose rider or that rider's user has no matching row,
            // so fewer than five entries can come back.
            var result = await (
                from x in query
                join rider in _context.Riders.AsNoTracking()
                    on x.RiderId equals rider.Id
                join user in _context.Users.AsNoTracking()
                    on rider.UserId equals user.Id
                select new Top5RiderCountDto
                {
                    // The rider Id comes from the joined Riders row, which equals the grouped
                    // RiderId because of the join condition.
                    RiderId = rider.Id,
                    Username = user.Name,
                    Orders = x.OrdersCount
                }
            ).ToListAsync(cancellationToken);

            // Each entry carries its delivered order count from the grouping step.
            return result;
        }

    }
}
