/*
 * Reads kitchen data for an admin detail view and works out a user's kitchen setup status.
 * GetKitchenByIdForAdminAsync builds the kitchen view in one untracked query that joins the
 * kitchen to its seller and looks up the seller's phone in the users table.
 * GetKitchenStatusAndMessageAsync first checks the user's role, then either returns the linked ASP
 * id or derives a status and message from the user's kitchen. Neither method writes to the
 * context.
 */
using Solvono.DataObject.DTOs.Chef;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.DataObject.DTOs.SuperAdmin;
using Solvono.DataObject.DTOs.SuperAdmin.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enums;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Helpers.LogHelper;
using Microsoft.EntityFrameworkCore;

namespace Solvono.Infrastructure.Repositories.Concrete;

public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
{
    public async Task<KitchenViewModel> GetKitchenByIdForAdminAsync(long kitchenId)
    {
        // The inner join means a kitchen with no matching seller returns null, just as an unknown
        // id does.
        return await (
       from k in _context.Kitchens.AsNoTracking()
       join seller in _context.Sellers on k.SellerId equals seller.SellerId
       where k.KitchenId == kitchenId
       select new KitchenViewModel
       {
           KitchenId = k.KitchenId,
           KitchenName = k.KitchenName,
           KitchenImage = k.KitchenImage,
           SubscriptionStatus = k.SubscriptionStatus,
           UserExpireDate = k.UserExpireDate,
           IsLimitExceeded = k.IsLimitExceeded,
           SellerFullName = seller.FirstName + " " + seller.LastName,
           SellerEmail = seller.EmailId,
           SellerPhone = _context.Users
               .Where(a => a.UserId == seller.SellerId)
               .Select(a => a.MobileNo)
               .FirstOrDefault() ?? null
       }).FirstOrDefaultAsync();
    }

    public async Task<KitchenDataViewModel> GetKitchenStatusAndMessageAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        try
        {
            // These are two separate role queries. If both match, the ASP branch wins.
            var isAdmin = await _context.Users.AnyAsync(u => u.UserId == userId && u.UserRole == "ADMIN");
            var isAsp = await _context.Users.AnyAsync(u => u.UserId == userId && u.UserRole == "ASP");

            if (isAsp)
            {
                var aspUser = await _context.Sellers
                   .AsNoTracking()
                   .Where(s => s.AspUserId != null && s.AspUserId.Value == userId)
                   .Select(s => new { s.AspUserId})
                   .FirstOrDefaultAsync(cancellationToken);

                return new KitchenDataViewModel { ASPId = aspUser?.AspUserId };
            }
            else
            {
                // This role filters the user row: "SELLER" when the admin check matched, "CHEF"
                // otherwise.
                string roleToMatch = isAdmin ? "SELLER" : "CHEF";

                var userDetails = await _context.Users
                   .AsNoTracking()
                   .Where(u => u.UserId == userId && u.UserRole == roleToMatch)
                   .Select(u => new { u.UserKitchenId, u.UserRole })
                   .FirstOrDefaultAsync(cancellationToken);

                // When no user row matches the role, or the user has no kitchen, the result is
                // "Completed".
                if (userDetails == null || userDetails.UserKitchenId == null)
                    return new KitchenDataViewModel { Status = "Completed" };

                var kitchen = await _context.Kitchens
                   .AsNoTracking()
                   .Where(k => k.KitchenId == userDetails.UserKitchenId)
                   .Select(k => new {
                       k.KitchenName,
                       k.SubscriptionStatus
                   })
                   .FirstOrDefaultAsync(cancellationToken);

                // For example, kitchen "Default" with status "Expired" gives Status "NotRequired"
                // and Message "Expired". Status "Active" gives a null Message. When the kitchen is
                // missing, the result is "Completed" with a null Message.
                return new KitchenDataViewModel
                {
                    Status = kitchen?.KitchenName == "Default" ? "NotRequired" : "Completed",
                    Message = kitchen?.SubscriptionStatus != "Active" ? kitchen?.SubscriptionStatus : null
                };
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so the caller sees it instead of an empty model.
            throw;
        }
        catch (Exception ex)
        {
            // Any other error is logged, and a model with all default values is returned.
            LogGenerator.LogError(ex);
            return new KitchenDataViewModel();
        }
    }
}
