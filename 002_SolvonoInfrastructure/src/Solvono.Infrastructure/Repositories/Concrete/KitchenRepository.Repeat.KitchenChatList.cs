/*
 * Returns one page of kitchen–rider chats as view models, plus the count of all chats that match
 * the filter. The count is taken first, and the method returns early when it is zero. Each chat
 * takes its timestamp and last message from its newest history entry whose ChatDeleteFor is not 2,
 * or falls back to the chat's own CreatedAt. Chats are sorted newest first before paging.
 */
using System.Linq.Expressions;
using Solvono.DataObject.DTOs;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.DTO.Pagination;
using Solvono.Shared.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    public async Task<(List<ChatUsersViewModel> Data, int TotalCount)> GetKitchenChatList(Guid kitchenId, PaginationFilter validFilter,
        Expression<Func<KitchenRiderChat, bool>>? queryFilter, bool asNoTracking, CancellationToken cancellationToken)
    {
        var chats = _context.KitchenRiderChats.AsQueryable();
        chats = chats.ApplyTracking(asNoTracking);

        // A null filter becomes an always-true predicate, so every chat is counted.
        var query = chats.Where(queryFilter ?? (k => true));
        var totalCount = await query.CountAsync(cancellationToken);
        // With no matches, the method returns an empty list without running the projection query.
        if (totalCount == 0) return ([], totalCount);

        query = query.ApplyInclude(k => k.Rider.Rider)
            .ApplyInclude(k=>k.KitchenRiderChatHistories);

        // Paging skips (PageNumber − 1) × PageSize rows; for example, page 3 of size 10 skips 20
        // and takes 10.
        var response  =query.Select(k => new ChatUsersViewModel()
        {
            Id =  k.Id,
            Name =  k.Rider.Name,
            Image = !string.IsNullOrEmpty(k.Rider.Rider.Image)? _objectStorageService.GetObject(k.Rider.Rider.Image,30):null,
            CreatedAt = k.KitchenRiderChatHistories.Where(history => (int)history.ChatDeleteFor != 2).Any()? k.KitchenRiderChatHistories.Where(history => 
                    (int)history.ChatDeleteFor != 2)
                .OrderByDescending(h => h.CreatedAt).Select(h => h.CreatedAt).FirstOrDefault():k.CreatedAt,
            LastMessage = k.KitchenRiderChatHistories.Where(history => (int)history.ChatDeleteFor != 2).Any()
                ?   k.KitchenRiderChatHistories.Where(history => 
                        (int)history.ChatDeleteFor != 2)
                    .OrderByDescending(h => h.CreatedAt).Select(h => h.Message).FirstOrDefault():null
        }).OrderByDescending(u => u.CreatedAt).Skip((validFilter.PageNumber - 1) * validFilter.PageSize).Take(validFilter.PageSize).ToListAsync(cancellationToken);

        // The list query starts above and is only awaited here.
        return ( await response, totalCount);
    }
}
