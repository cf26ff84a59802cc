/*
 * Serves paged reads of kitchen–rider chat data: one lists chat pairs and the other lists the
 * messages of a chat history. Both start from the table with optional change tracking, apply the
 * caller's filter, count the matches and return early with an empty list when there are none.
 * Otherwise they project the rows into view models and cut out one page. Each returns the page
 * together with the total count, so callers can work out how many pages exist.
 */
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.DataAccess.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        public async Task<(List<ChatUsersViewModel> items, int TotalRecords)> GetChatRiders(bool asNoTracking, Expression<Func<KitchenRiderChat, bool>>? queryFilter, CancellationToken cancellationToken, PaginationFilter validFilter)
        {

            var query = _context.KitchenRiderChats
                .AsQueryable()
                 .ApplyTracking(asNoTracking);
            // A null filter becomes an always-true predicate, so every row is counted and
            // returned.
            query = query.Where(queryFilter ?? (k => true));
            // The count runs on the filtered query before paging, so it reports all matches rather
            // than the size of one page.
            var totalRecords = await query.CountAsync(cancellationToken);

            // When there are no matches, the second query is skipped.
            if (totalRecords == 0)
                return (new List<ChatUsersViewModel>(), totalRecords);

            var items = await query
                .Select(k => new ChatUsersViewModel
                {
                    KitchenId = k.KitchenId,
                    RiderId = k.RiderId,
                    KitchenName = k.Kitchen.User.FullName,
                    KitchenRestaurantName = k.Kitchen.User.AppSetting.ModeRestaurantName,

                    RiderName = k.Rider.FullName
                })
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize)
                .ToListAsync(cancellationToken);

            return (items, totalRecords);
        }
        public async Task<(List<ChattingViewModel> items, int TotalRecords)> GetChatHistory(bool asNoTracking, Expression<Func<KitchenRiderChatHistory, bool>>? queryFilter, CancellationToken cancellationToken, PaginationFilter validFilter)
        {

            var query = _context.KitchenRiderChatHistories
                .AsQueryable()
                 .ApplyTracking(asNoTracking);
            query = query.Where(queryFilter ?? (k => true));
            var totalRecords = await query.CountAsync(cancellationToken);

            if (totalRecords == 0)
                return (new List<ChattingViewModel>(), totalRecords);

            var items = await query
                .Select(k => new ChattingViewModel
                {
                    Id = k.Id,
                    Mode = k.Mode,
                    Message = k.Message,
                    CreatedAt = k.CreatedAt
                })
                .OrderByDescending(u => u.CreatedAt)
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize)
                .ToListAsync(cancellationToken);

            return (items, totalRecords);
        }
    }
}
