/*
 * Returns one page of kitchen–customer chats for a chat user list, with the total count. The chats
 * are filtered, counted over the whole filtered set, and projected to the customer's name, image
 * link and latest message. The page is ordered by most recent activity first.
 */
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Generic;
using Solvono.DataObject.Entities;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        public async Task<(List<ChatUsersViewModel> items, int totalRecords)> GetUsersForChat(
            PaginationFilter validFilter
            , Expression<Func<KitchenCustomerChat, bool>>? queryFilter, bool asNoTracking, CancellationToken cancellationToken)
        {
            var query = _context.KitchenCustomerChats.AsQueryable().ApplyTracking(asNoTracking);

            // A null filter is replaced by one that matches every chat.
            query = query.Where(queryFilter ?? (k => true));

            var totalRecords = await query.CountAsync(cancellationToken);
            // With no matches, this returns early and skips the projection and paging query.
            if (totalRecords == 0)
                return (new List<ChatUsersViewModel>(), totalRecords);

            // History rows with ChatDeleteFor equal to 2 are ignored. If none remain, CreatedAt
            // falls back to the chat's own creation time and LastMessage is null.
            var projectedQuery = query.ApplyInclude(k => k.Customer.Customer)
                .ApplyInclude(k => k.KitchenCustomerChatHistories)
                .Select(k => new ChatUsersViewModel
                {
                    Id = k.Id,
                    Name = k.Customer.Name,
                    Image = !string.IsNullOrEmpty(k.Customer.Customer.Image) ? _objectStorageService.GetObject(k.Customer.Customer.Image, 30) : null,
                    CreatedAt = k.KitchenCustomerChatHistories.Where(history => history.ChatDeleteFor != 2).Any()
                    ? k.KitchenCustomerChatHistories.Where(history => history.ChatDeleteFor != 2).OrderByDescending(h => h.CreatedAt).Select(h => h.CreatedAt).FirstOrDefault()
                    : k.CreatedAt,
                    LastMessage = k.KitchenCustomerChatHistories.Where(history => history.ChatDeleteFor != 2).Any() ?
                    k.KitchenCustomerChatHistories.Where(history => history.ChatDeleteFor != 2).OrderByDescending(h => h.CreatedAt).Select(h => h.Message).FirstOrDefault()
                    : null
                });

            // Paging is applied after sorting. For example, PageNumber 3 and PageSize 10 skips 20
            // rows and takes the next 10.
            var items = await projectedQuery.OrderByDescending(u => u.CreatedAt)
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize)
                .ToListAsync(cancellationToken);

            // totalRecords is the filtered count taken before paging, so it can exceed the number
            // of items returned.
            return (items, totalRecords);
        }
    }
}
