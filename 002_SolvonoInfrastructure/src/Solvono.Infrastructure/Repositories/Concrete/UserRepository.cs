/*
 * Reads and writes users and the records tied to them (kitchens, riders, customers, wallets,
 * payment transactions, review replies and likes, phone verifications, admin notifications, user
 * details) through one injected Entity Framework Core context, and also returns paged, projected
 * lists for review replies and for users with roles. Most add, update and remove methods only
 * stage changes in that shared context, so the caller decides when SaveChanges runs. A few methods
 * save immediately, and because SaveChanges flushes everything the context tracks, they also
 * commit whatever other methods staged earlier. The ExecuteDeleteAsync methods skip the change
 * tracker and delete rows in the database at once, before any staged work is saved.
 */
#nullable disable

using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.DTOs.SuperAdmin.SubAdmin;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Migrations;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Models.Pagination;
using static Solvono.Shared.Enums.GlobalEnums;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Solvono.Infrastructure.Repositories.Concrete;

/// <summary>
/// Builds on GenericRepository&lt;User&gt; and hands it the same context, so generic and
/// user-specific operations share one unit of work and one change tracker.
/// </summary>
public class UserRepository(ApplicationDbContext context, IObjectStorageService objectStorageService) :
    GenericRepository<User>(context),
    IUserRepository
{
    /// <summary>
    /// A second reference to the context passed to the base class, so entity sets beyond Users can
    /// be queried here.
    /// </summary>
    private readonly ApplicationDbContext _context = context;
    /// <summary>
    /// Used only in GetRepliesAsync, to turn stored customer and kitchen image paths into values
    /// returned to the client.
    /// </summary>
    private readonly IObjectStorageService _objectStorageService = objectStorageService;
    /// <summary>
    /// Returns one page of replies shaped for the caller, together with the number of matching
    /// replies before paging. LoginUserId is compared with both customer ids and kitchen ids to
    /// mark the caller's own replies and likes.
    /// </summary>
    public async Task<(List<ReviewRepliesViewModel>, int)> GetRepliesAsync(
     Guid LoginUserId,
     Expression<Func<ReplyTo_CustomerReviewToOrder, bool>> queryFilter,
     Func<IQueryable<ReplyTo_CustomerReviewToOrder>, IOrderedQueryable<ReplyTo_CustomerReviewToOrder>> orderBy,
     PaginationFilter validFilter,
     bool asNoTracking = true,
     CancellationToken cancellationToken = default)
    {


        var query = _context.ReplyTo_CustomerReviewToOrders.AsQueryable();
        // The ApplyTracking extension picks tracked or untracked querying from asNoTracking before
        // any filter is added.
        query = query.ApplyTracking(asNoTracking);

        // A null filter becomes a match-all predicate, so Where always runs and every reply
        // counts.
        query = query.Where(queryFilter ?? (k => true));

        // Ordering is applied before the count and before paging, because ApplyPagination later
        // slices this ordered sequence.
        if (orderBy != null)
            query = orderBy(query);

        // The total covers every filtered reply, not just one page. When it is zero, the method
        // returns an empty list with 0 and never runs the projection query.
        var totalRecord = await query.CountAsync(cancellationToken);
        if (totalRecord == 0) return (new List<ReviewRepliesViewModel>(), totalRecord);

        // ReplyByMe is true when either author id equals LoginUserId. Name and Image use the
        // customer branch when CustomerId is set, otherwise the kitchen branch, otherwise an empty
        // string. A customer with no image gets a null Image, while a kitchen uses its first image
        // with a non-empty path. IsLiked is true if a customer reply has any like whose CustomerId
        // differs from LoginUserId, or a kitchen reply has any like whose KitchenId differs.
        // Example: a customer reply liked only by the caller as a customer gives false for the
        // customer test. Pagination is applied after the projection.
        var data = await query
            .Include(o => o.Kitchen)
                .ThenInclude(r => r.KitchenImages)
            
            .Include(o => o.Customer)
                .ThenInclude(c => c.User)
            .Include(o => o.ReplyTo_CustomerReviewToOrder_Likes)
            .Select(r => new ReviewRepliesViewModel
            {
                Id = r.Id,
                ReplyByMe = (r.CustomerId == LoginUserId || r.KitchenId == LoginUserId) ? true : false,
                Comment = r.Message,
                Name = r.CustomerId != null ? r.Customer.User.Name : r.KitchenId != null ? r.Kitchen.Name : "",
                Image = r.CustomerId != null ? (!(string.IsNullOrEmpty(r.Customer.Image)) ? _objectStorageService.GetObject(r.Customer.Image, 30) : null) :
                       r.KitchenId != null ? (r.Kitchen.KitchenImages.Any() ? r.Kitchen.KitchenImages.Where(s => !String.IsNullOrEmpty(s.Path)).Select(s => _objectStorageService.GetObject(s.Path, 30)).FirstOrDefault() : "") : "",
                Likes = r.ReplyTo_CustomerReviewToOrder_Likes.Count(),
                IsLiked = (r.CustomerId != null) && r.ReplyTo_CustomerReviewToOrder_Likes.Any(rc => (rc.CustomerId != LoginUserId)) ? true : r.KitchenId != null && r.ReplyTo_CustomerReviewToOrder_Likes.Any(rc => (rc.KitchenId != LoginUserId)) ? true : false,
                IsLikedByMe = r.ReplyTo_CustomerReviewToOrder_Likes.Any(rc => (rc.CustomerId == LoginUserId) || (rc.KitchenId == LoginUserId)),
                CreatedAt = r.CreatedAt
            })
            .ApplyPagination(validFilter)
            .ToListAsync(cancellationToken);

        // The tuple holds the current page and the total counted before paging.
        return (data, totalRecord);
    }


    /// <summary>
    /// Tracked lookup of the first payment transaction for the order; returns null when the order
    /// has none.
    /// </summary>
    public async Task<PaymentTransaction> GetPaymentTransactionAsync(Guid OrderId, CancellationToken cancellationToken)
    {
        return await _context.PaymentTransactions.FirstOrDefaultAsync(u => u.OrderId == OrderId, cancellationToken);
    }

    /// <summary>
    /// Tracked lookup of the user's Stripe account; returns null when the user has none.
    /// </summary>
    public async Task<StripeAccount> GetStripeAccountAsync(Guid UserId, CancellationToken cancellationToken)
    {
        return await _context.StripeAccounts.FirstOrDefaultAsync(u => u.UserId == UserId, cancellationToken);
    }


    /// <summary>
    /// Sorts users by CreatedAt ascending and takes the last one, so the most recently created
    /// user's SolvonoNumber is fed to the formatter. An empty Users table passes null.
    /// </summary>
    public async Task<string> GetSolvonoNumber(CancellationToken cancellationToken)
    {
        var result = await _context.Users
            .OrderBy(u => u.CreatedAt)
            .Select(u => u.SolvonoNumber)
            .LastOrDefaultAsync(cancellationToken);
        // The shared helper receives the latest number (or null) and the width argument 5, and its
        // result is returned unchanged.
        return Shared.Helpers.GeneralHelpers.GeneralHelpers.SolvonoFormattedNumber(result, 5);

    }


    /// <summary>
    /// Tracked, so a caller can change the returned user and save it. Returns null when no email
    /// matches.
    /// </summary>
    public async Task<User> GetByEmailAsync(string email, CancellationToken cancellationToken)
    {
        return await _context.Users.FirstOrDefaultAsync(u => u.Email == email, cancellationToken);
    }


    public async Task<bool> UserExistsAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // Untracked existence check; it loads no entity, only asks the database whether a match
        // exists.
        return await _context.Users.AsNoTracking().AnyAsync(u => u.Id == UserId, cancellationToken);
    }


    public async Task<bool> KitchenExistsAsync(Guid KitchenId, CancellationToken cancellationToken)
    {
        return await _context.Kitchens.AsNoTracking().AnyAsync(u => u.Id == KitchenId, cancellationToken);
    }


    public async Task<bool> IsUserAvailableAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // A user counts as available only when the status equals UserStatus.Active and the email
        // OTP is verified. Both sides of the status test are cast to int, so it compares the
        // stored numeric value.
        return await _context.Users.AsNoTracking().AnyAsync(u => u.Id == UserId && (int)u.Status == (int)UserStatus.Active && u.Is_EmailOtpVerified == true, cancellationToken);
    }
    public async Task<bool> IsUserIdAvailable(Guid UserId, CancellationToken cancellationToken)
    {
        // Matches on Id alone, with no status or verification test, unlike IsUserAvailableAsync.
        return await _context.Users.AsNoTracking().AnyAsync(u => u.Id == UserId, cancellationToken);
    }

    public async Task<bool> IsKitchenAvailable(Guid KitchenId, CancellationToken cancellationToken)
    {
        // Needs the kitchen's IsAvailable flag and an Active status on the kitchen's owning user;
        // a kitchen of an inactive user reports false.
        return await _context.Kitchens.AsNoTracking().AnyAsync(k => k.Id == KitchenId && k.IsAvailable && (int)k.User.Status == (int)UserStatus.Active, cancellationToken);
    }

    public async Task<Guid?> GetUserRoleIdAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // Reads only the RoleId column; when no user matches, the default of that column's type is
        // returned.
        var roleId = await _context.Users.AsNoTracking().Where(u => u.Id == UserId).Select(u => u.RoleId).FirstOrDefaultAsync(cancellationToken);
        return roleId;
    }

    public async Task<Guid> GetUserIdAgainstKitchenIdAsync(Guid KitchenId, CancellationToken cancellationToken)
    {
        // Returns Guid.Empty when no kitchen has this id, so callers must check for Guid.Empty
        // rather than null.
        return await _context.Kitchens.AsNoTracking().Where(u => u.Id == KitchenId).Select(u => u.UserId).FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<Guid> GetUserIdAgainstRiderIdAsync(Guid RiderId, CancellationToken cancellationToken)
    {
        // Same contract as the kitchen lookup: an unknown rider id yields Guid.Empty.
        return await _context.Riders.AsNoTracking().Where(u => u.Id == RiderId).Select(u => u.UserId).FirstOrDefaultAsync(cancellationToken);
    }
    public async Task<string> GetSolvonoAdminBaseUrlAsync(CancellationToken cancellationToken)
    {
        // Reads from the first SolvonoInfos row, with no ordering, so the table is expected to
        // hold a single settings row. Returns null when it is empty.
        return await _context.SolvonoInfos.AsNoTracking().Select(u => u.AdminBaseURL).FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<string> GetSolvonoAppPlayStoreURLAsync(CancellationToken cancellationToken)
    {
        // Same single-row read as the admin base URL, selecting the Play Store URL.
        return await _context.SolvonoInfos.AsNoTracking().Select(u => u.PlayStoreURL).FirstOrDefaultAsync(cancellationToken);
    }


    /// <summary>
    /// Returns the user only if the token matches and its expiry is not earlier than the current
    /// UTC time. The result is untracked, so changes to it need an explicit Update before saving.
    /// </summary>
    public async Task<User> GetRefreshTokenUser(string RefreshToken, CancellationToken cancellationToken)
    {
        return await _context.Users.AsNoTracking().Where(u => u.RefreshToken == RefreshToken && u.RefreshTokenExpiryTime >= DateTime.UtcNow).FirstOrDefaultAsync(cancellationToken);
    }


    public async Task<User> GetById(Guid id, CancellationToken cancellationToken)
    {
        // Untracked read; returns null for an unknown id.
        return await _context.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == id, cancellationToken);
    }


    public async Task<User> UserRolePermissionGetById(Guid userId, CancellationToken cancellationToken)
    {
        // Tracked, with the role, its module permissions and each permission's module loaded, so
        // permission checks need no further queries.
        return await _context.Users
            .Include(u => u.Role)
            .ThenInclude(r => r.RoleModulePermissions)
            .ThenInclude(p => p.Module)
            .FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
    }

    public async Task<string> GetMailByUserId(Guid Id, CancellationToken cancellationToken)
    {
        // Projects only the email column; null when the id is unknown.
        return await _context.Users.AsNoTracking().Where(u => u.Id == Id).Select(u => u.Email).FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<string> GetRoleNameById(Guid RoleId, CancellationToken cancellationToken)
    {
        // Projects only the role name; null when the role id is unknown.
        return await _context.Roles.AsNoTracking().Where(u => u.Id == RoleId).Select(u => u.Name).FirstOrDefaultAsync(cancellationToken);
    }
    #region Review

    public async Task<CustomerReviewToOrder_Like> GetCustomerOrderReviewLikeAsync(Guid CustomerId, Guid ReviewId, CancellationToken cancellationToken = default)
    {
        // Tracked, so the returned like can be passed straight to
        // DeleteCustomerReviewToOrder_LikeAsync for unliking.
        return await _context.CustomerReviewToOrder_Likes
            .FirstOrDefaultAsync(c => c.CustomerId == CustomerId && c.CustomerOrderReviewId == ReviewId, cancellationToken);
    }

    /// <summary>
    /// Finds the customer's like on a reply; null means the customer has not liked it yet.
    /// </summary>
    public async Task<ReplyTo_CustomerReviewToOrder_Like> GetReplyToCustomerReviewToOrderLikes(Guid CustomerId, Guid ReplyToId, CancellationToken cancellationToken = default)
    {
        return await _context.ReplyTo_CustomerReviewToOrder_Likes
            .FirstOrDefaultAsync(c => c.CustomerId == CustomerId && c.ReplyTo_CustomerReviewToOrderId == ReplyToId, cancellationToken);
    }
    /// <summary>
    /// Runs the same query as GetCustomerOrderReviewLikeAsync and matches on CustomerId.
    /// </summary>
    public async Task<CustomerReviewToOrder_Like> GetKitchens_CustomerOrderReviewLikeAsync(Guid CustomerId, Guid ReviewId, CancellationToken cancellationToken = default)
    {
        return await _context.CustomerReviewToOrder_Likes
            .FirstOrDefaultAsync(c => c.CustomerId == CustomerId && c.CustomerOrderReviewId == ReviewId, cancellationToken);
    }

    /// <summary>
    /// Finds a kitchen's like on a reply by KitchenId, with the same meaning of null as the
    /// customer version.
    /// </summary>
    public async Task<ReplyTo_CustomerReviewToOrder_Like> GetKitchens_ReplyToCustomerReviewToOrderLikes(Guid KitchenId, Guid ReplyToId, CancellationToken cancellationToken = default)
    {
        return await _context.ReplyTo_CustomerReviewToOrder_Likes
            .FirstOrDefaultAsync(c => c.KitchenId == KitchenId && c.ReplyTo_CustomerReviewToOrderId == ReplyToId, cancellationToken);
    }

    /// <summary>
    /// Matches both the reply id and the customer id, so a reply written by someone else returns
    /// null, the same as a missing reply.
    /// </summary>
    public async Task<ReplyTo_CustomerReviewToOrder> GetReplyTo_CustomerReviewToOrderAsyncAsync(Guid CustomerId, Guid ReplyId, CancellationToken cancellationToken)
    {
        return await _context.ReplyTo_CustomerReviewToOrders
            .FirstOrDefaultAsync(r => r.CustomerId == CustomerId && r.Id == ReplyId, cancellationToken);
    }

    /// <summary>
    /// The kitchen version of the ownership-scoped reply lookup.
    /// </summary>
    public async Task<ReplyTo_CustomerReviewToOrder> GetKitchens_ReplyTo_CustomerReviewToOrderAsyncAsync(Guid KitchenId, Guid ReplyId, CancellationToken cancellationToken)
    {
        return await _context.ReplyTo_CustomerReviewToOrders
            .FirstOrDefaultAsync(r => r.KitchenId == KitchenId && r.Id == ReplyId, cancellationToken);
    }
    #endregion

    public async Task<string> GetUserTimeZoneAsync(Guid UserId, CancellationToken cancellationToken = default)
    {
        // Projects only TimeZone; null for an unknown user or an unset zone.
        return await _context.Users
            .Where(u => u.Id == UserId)
            .Select(u => u.TimeZone)
            .FirstOrDefaultAsync(cancellationToken);
    }
    #region Reports

    public async Task<decimal?> GetSolvonoRevenueAsync(Guid SuperAdminId, CancellationToken cancellationToken)
    {
        // Reads the Balance of the first wallet owned by the given admin user; the default value
        // is returned when that user has no wallet.
        var total = await _context.Wallets
            .Where(r => r.UserId == SuperAdminId)
            .Select(w => w.Balance)
            .FirstOrDefaultAsync(cancellationToken);
        return total;

    }
    /// <summary>
    /// Nets platform profit over the wallet transactions that match the optional filter. Rows of
    /// type PlatformProfit add their Amount and all other types subtract it.
    /// </summary>
    public async Task<decimal?> GetSolvonoProfitAsync(Expression<Func<WalletTransaction, bool>> riderFilter, CancellationToken cancellationToken)
    {
        var query = _context.WalletTransactions.AsNoTracking();

        if (riderFilter != null)
            query = query.Where(riderFilter);

        // When no transaction matches, 0 is returned without running the sum.
        bool hasAny = await query.AnyAsync(cancellationToken);
        if (!hasAny)
            return 0;                       

        // Example: profits 10.00 and 3.00 with one other row of 2.505 sum to 10.495.
        decimal total = await query
            .SumAsync(t => t.TransactionType == TransactionType.PlatformProfit ? t.Amount : 0 - t.Amount, cancellationToken);

        // Truncates toward zero at two decimals rather than rounding: 10.495 becomes 1049.5,
        // truncated to 1049, giving 10.49, and -1.239 gives -1.23.
        return Math.Truncate(total * 100) / 100;
    }
    #endregion

    #region Fetch Records

    public async Task<string> GetPreviousTransactionIncoiveId(CancellationToken cancellationToken = default)
    {
        // Takes the InvoiceId of the payment transaction with the latest TransactionDate.
        var result = await _context.PaymentTransactions
            .OrderByDescending(order => order.TransactionDate)
            .Select(order => order.InvoiceId).FirstOrDefaultAsync(cancellationToken: cancellationToken);

        // With no transactions, or a latest one whose InvoiceId is null or empty, a fixed starting
        // invoice id is returned instead.
        if (string.IsNullOrEmpty(result))
        {
            return "SOLVONO-TRN-INV-000";
        }
        return result;
    }
    public async Task<PaymentTransaction> GetPaymentIntentTransactionAsync(string PaymentIntentId, CancellationToken cancellationToken)
    {
        // Tracked lookup by the payment intent id, so the returned transaction can be updated and
        // saved.
        return await _context.PaymentTransactions
            .Where(pt => pt.PaymentIntentId == PaymentIntentId)
            .FirstOrDefaultAsync(cancellationToken);
    }


    public async Task<Wallet> GetKitchenWalletAsync(Guid KitchenId, CancellationToken cancellationToken = default)
    {
        // Matches a wallet through its user's first kitchen only. The kitchen collection has no
        // ordering here, so a user with several kitchens is matched on whichever one the database
        // lists first.
        return await _context.Wallets.Where(u => u.User.Kitchens.FirstOrDefault().Id == KitchenId).FirstOrDefaultAsync(cancellationToken);
    }


    public async Task<Wallet> GetUserWalletAsync(Guid UserId, CancellationToken cancellationToken = default)
    {
        // Tracked lookup of a user's wallet; null when the user has none.
        return await _context.Wallets.Where(u => u.UserId == UserId).FirstOrDefaultAsync(cancellationToken);
    }



    public async Task<AdminNotification> GetAdminNotificationAsync(Guid NotificationId, CancellationToken cancellationToken = default)
    {
        // Tracked, so it can be edited and passed to UpdateAdminNotificationAsync.
        return await _context.AdminNotifications.Where(u => u.Id == NotificationId).FirstOrDefaultAsync(cancellationToken);
    }





    /// <summary>
    /// Resolves the wallet in two queries: first the customer's user id, then that user's wallet.
    /// </summary>
    public async Task<Wallet> GetCustomerWalletAsync(Guid customerId, CancellationToken cancellationToken = default)
    {
        var userId = await _context.Customers
            .Where(c => c.Id == customerId)
            .Select(c => c.UserId)
            .FirstOrDefaultAsync(cancellationToken);

        // An unknown customer id projects to Guid.Empty, which ends the method with null before
        // the wallet query runs.
        if (userId == Guid.Empty)
        {
            return null;
        }

        return await _context.Wallets
            .Where(w => w.UserId == userId)
            .FirstOrDefaultAsync(cancellationToken);
    }
    #endregion

    #region Add Records
    public async Task AddUserStripeAccountAsync(StripeAccount stripeAccount, CancellationToken cancellationToken)
    {
        // Staged only; the Stripe account is inserted at the caller's next SaveChanges.
        await _context.StripeAccounts.AddAsync(stripeAccount, cancellationToken);
    }

    public async Task AddPhoneVerficationAsync(PhoneVerfication phoneVerfication, CancellationToken cancellationToken)
    {
        // Staged only; nothing is written until the caller saves.
        await _context.phoneVerfications.AddAsync(phoneVerfication, cancellationToken);
    }

    public async Task DeletePhoneVerificationByPhoneAsync(string phoneNumber, CancellationToken cancellationToken)
    {
        // Removes only the first record with this number; any further records for the same number
        // stay.
        var phone = await _context.phoneVerfications.FirstOrDefaultAsync(p => p.PhoneNumber == phoneNumber, cancellationToken);
        if (phone != null)
        {
            _context.phoneVerfications.Remove(phone);
            // Saves synchronously, so this commits every change pending in the shared context, not
            // just this removal.
            _context.SaveChanges();
        }
    }

    public async Task<PhoneVerfication> GetByPhoneNumberAsync(string phoneNumber, CancellationToken cancellationToken)
    {
        // When a number has several verification records, the newest by CreatedAt is returned.
        return await _context.phoneVerfications
            .Where(p => p.PhoneNumber == phoneNumber)
            .OrderByDescending(p => p.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
    }


    public async Task UpdatePhoneVerificationAsync(PhoneVerfication phoneVerification, CancellationToken cancellationToken)
    {
        // Update marks the entity as modified and the save follows immediately, committing any
        // other pending changes too.
        _context.phoneVerfications.Update(phoneVerification);
        await _context.SaveChangesAsync(cancellationToken);
    }



    /// <summary>
    /// Both entities are staged together, so the caller's single SaveChanges inserts the user and
    /// the kitchen as one batch.
    /// </summary>
    public async Task AddUserKitchenAsync(User user, Kitchen kitchen, CancellationToken cancellationToken)
    {
        await _context.Users.AddAsync(user, cancellationToken);
        await _context.Kitchens.AddAsync(kitchen, cancellationToken);
    }

    /// <summary>
    /// Stages a user, rider, vehicle and wallet as one set to be inserted by the caller's next
    /// save.
    /// </summary>
    public async Task AddUserRiderVehicleAsync(User user, Rider rider, RiderVehicle riderVehicle, Wallet wallet, CancellationToken cancellationToken)
    {
        await _context.Users.AddAsync(user, cancellationToken);
        await _context.Riders.AddAsync(rider, cancellationToken);
        await _context.RiderVehicles.AddAsync(riderVehicle, cancellationToken);
        await _context.Wallets.AddAsync(wallet, cancellationToken);
    }

    public async Task AddUserRiderDocumentsAsync(List<RiderDocuments> documents, CancellationToken cancellationToken)
    {
        // Stages every document in the list; an empty list stages nothing.
        await _context.RiderDocuments.AddRangeAsync(documents, cancellationToken);
    }

    public async Task AddUserCustomerAsync(User user, Customer customer, CancellationToken cancellationToken)
    {
        await _context.Users.AddAsync(user, cancellationToken);
        // Stages a user and customer profile together for one save.
        await _context.Customers.AddAsync(customer, cancellationToken);
    }

    public async Task AddKitchenWalletAsync(Wallet wallet, CancellationToken cancellationToken)
    {
        // The kitchen, customer and rider wallet methods all stage a wallet the same way; they
        // differ only in name.
        await _context.Wallets.AddAsync(wallet, cancellationToken);
    }

    public async Task AddCustomerWalletAsync(Wallet wallet, CancellationToken cancellationToken)
    {
        await _context.Wallets.AddAsync(wallet, cancellationToken);
    }

    public async Task AddRiderWalletAsync(Wallet wallet, CancellationToken cancellationToken)
    {
        await _context.Wallets.AddAsync(wallet, cancellationToken);
    }

    public async Task AddReplyTo_CustomerReviewToOrder_LikeAsync(ReplyTo_CustomerReviewToOrder replyTo_CustomerReviewToOrder, CancellationToken cancellationToken)
    {
        // This overload takes a reply entity and stages a new reply, not a like. The compiler
        // chooses between the two overloads by argument type.
        await _context.ReplyTo_CustomerReviewToOrders.AddAsync(replyTo_CustomerReviewToOrder, cancellationToken);
    }

    public async Task AddCustomerReviewToOrder_LikeAsync(CustomerReviewToOrder_Like customerReviewToOrder_Like, CancellationToken cancellationToken)
    {
        // Stages a like on a review; the caller saves.
        await _context.CustomerReviewToOrder_Likes.AddAsync(customerReviewToOrder_Like, cancellationToken);
    }

    public async Task AddReplyTo_CustomerReviewToOrder_LikeAsync(ReplyTo_CustomerReviewToOrder_Like replyTo_CustomerReviewToOrder, CancellationToken cancellationToken)
    {
        // This overload takes a like entity and stages it in the reply likes set.
        await _context.ReplyTo_CustomerReviewToOrder_Likes.AddAsync(replyTo_CustomerReviewToOrder, cancellationToken);
    }

    public async Task CreatePaymentTransactionAsync(PaymentTransaction paymentTransaction, CancellationToken cancellationToken = default)
    {
        // Staged only; the transaction is inserted on the caller's save.
        await _context.PaymentTransactions.AddAsync(paymentTransaction, cancellationToken);
    }

    public async Task AddWalletTransactionAsync(WalletTransaction walletTransaction, CancellationToken cancellationToken)
    {
        // Staged only; it is not included in a profit total until saved.
        await _context.WalletTransactions.AddAsync(walletTransaction, cancellationToken);
    }
    #endregion

    #region Update Records
    public void UpdateUserStripeAccountAsync(StripeAccount stripeAccount)
    {
        // Synchronous despite its name: it only marks the account as modified for the next
        // SaveChanges.
        _context.StripeAccounts.Update(stripeAccount);
    }
    public async Task AddReplyTo_CustomerReviewToOrderAsync(ReplyTo_CustomerReviewToOrder replyTo_CustomerReviewToOrder, CancellationToken cancellationToken = default)
    {
        // Stages a new reply; the caller saves.
        await _context.ReplyTo_CustomerReviewToOrders.AddAsync(replyTo_CustomerReviewToOrder, cancellationToken);
    }

    public void UpdateWalletAsync(Wallet wallet)
    {
        // Marks the wallet modified; a balance change is only persisted when the caller saves.
        _context.Wallets.Update(wallet);
    }

    public void UpdatePaymentTransactionAsync(PaymentTransaction paymentTransaction)
    {
        // Marks the transaction modified for the caller's next save.
        _context.PaymentTransactions.Update(paymentTransaction);
    }

    public async Task UpdateReadAllNotificationsAsync(Guid SuperAdminId, CancellationToken cancellationToken)
    {
        // Loads every notification for the user as tracked entities, because the change tracker
        // must see the new status.
        var records = await _context.AdminNotifications
       .Where(n => n.UserId == SuperAdminId)
       .ToListAsync(cancellationToken);

        // Sets Status to the Read value on each loaded entity in memory. SaveChanges then finds
        // the changed rows by comparing against the loaded snapshot.
        records
            .AsParallel()
            .ForAll(n => n.Status =(int)AdminNotificationStatus.Read);

       
        // Saves immediately, writing the changed statuses and anything else pending in the
        // context.
        await _context.SaveChangesAsync(cancellationToken);
    }

    public void UpdateAdminNotificationAsync(AdminNotification adminNotification)
    {
        // Marks the notification modified for the caller's save.
        _context.AdminNotifications.Update(adminNotification);
    }
    #endregion

    #region Delete Records
    public async Task DeleteAccount_KitcenColumnsAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // ExecuteDeleteAsync runs a DELETE straight away. It does not wait for SaveChanges, cannot
        // be undone by discarding staged changes, and leaves already tracked entities as they are.
        await _context.KitchenColumns
           .Where(tr => tr.UserId == UserId)
           .ExecuteDeleteAsync(cancellationToken);
    }
    public async Task DeleteAccount_WalletTransactionsAsync(Guid WalletId, CancellationToken cancellationToken)
    {
        // Runs at once, so a wallet's transactions are gone before the wallet removal staged by
        // DeleteAccount_WalletAsync is saved.
        await _context.WalletTransactions
           .Where(tr => tr.WalletId == WalletId)
           .ExecuteDeleteAsync(cancellationToken);
    }
    public void DeleteAccount_WalletAsync(Wallet wallet)
    {
        // Only stages the removal; the wallet row is deleted at the caller's next SaveChanges.
        _context.Wallets.Remove(wallet);
    }
    public void DeleteAccount_KitchenAsync(Kitchen kitchen)
    {
        // Staged removal of the kitchen, applied when the caller saves.
        _context.Kitchens.Remove(kitchen);
    }
    public void DeleteAccount_RiderAsync(Rider rider)
    {
        // Staged removal of the rider, applied when the caller saves.
        _context.Riders.Remove(rider);
    }

    public void DeleteAccount_CustomerAsync(Customer customer)
    {
        // Staged removal of the customer, applied when the caller saves.
        _context.Customers.Remove(customer);
    }

    public async Task DeleteAccount_PromotionsAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // Immediate bulk delete of every promotion owned by the user.
        await _context.Promotions
                .Where(p => p.UserId == UserId)
                .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task DeleteAccount_PaymentMethodsAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // Immediate bulk delete of the user's payment methods.
        await _context.PaymentMethods
                    .Where(p => p.UserId == UserId)
                    .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task DeleteAccount_UserStripeAccountAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // Immediate bulk delete, unlike UpdateUserStripeAccountAsync, which waits for a save.
        await _context.StripeAccounts
                    .Where(p => p.UserId == UserId)
                    .ExecuteDeleteAsync(cancellationToken);
    }
    public async Task DeleteAccount_UserDetailsAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // Immediate bulk delete of the user's detail rows.
        await _context.UserDetails
                    .Where(p => p.UserId == UserId)
                    .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task DeleteAccount_BillingPlansAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // Immediate bulk delete of the user's billing plans.
        var rowCount = await _context.BillingPlans
             .Where(p => p.UserId == UserId)
             .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task DeleteAccount_FAQsAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // Immediate bulk delete of the user's FAQs.
        var rowCount = await _context.Faqs
             .Where(p => p.UserId == UserId)
             .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task DeleteAccount_BannersAsync(Guid UserId, CancellationToken cancellationToken)
    {

        // Immediate bulk delete of the user's banners.
        var rowCount = await _context.Banners
                        .Where(p => p.UserId == UserId)
                        .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task DeleteAccount_GeofencesAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // Immediate bulk delete of the user's geofences.
        var rowCount = await _context.Geofences
            .Where(p => p.UserId == UserId)
            .ExecuteDeleteAsync(cancellationToken);
    }
    public async Task DeleteAccount_TaxesAsync(Guid UserId, CancellationToken cancellationToken)
    {

        // Immediate bulk delete of the user's taxes.
        var rowCount = await _context.Taxes
                        .Where(p => p.UserId == UserId)
                        .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task DeleteWalletAsync(Guid UserId, CancellationToken cancellationToken)
    {
        // Looks up the first wallet for the user; when none exists, the method does nothing.
        var wallet = await _context.Wallets.FirstOrDefaultAsync(w => w.UserId == UserId);
        if (wallet != null)
        {
            // Staged only, unlike the ExecuteDelete methods above; the caller must save.
            _context.Wallets.Remove(wallet);
        }
    }

    public void DeleteCustomerReviewToOrder_LikeAsync(CustomerReviewToOrder_Like customerReviewToOrder_Like)
    {
        // Staged removal used for unliking a review.
        _context.CustomerReviewToOrder_Likes.Remove(customerReviewToOrder_Like);
    }

    public void DeleteReplyTo_CustomerReviewToOrder_LikeAsync(ReplyTo_CustomerReviewToOrder_Like replyTo_CustomerReviewToOrder)
    {
        // Staged removal of a reply like.
        _context.ReplyTo_CustomerReviewToOrder_Likes.Remove(replyTo_CustomerReviewToOrder);
    }

    public void DeleteReplyTo_CustomerReviewToOrderAsync(ReplyTo_CustomerReviewToOrder replyTo_CustomerReviewToOrder)
    {
        // Staged removal of a reply; the caller saves.
        _context.ReplyTo_CustomerReviewToOrders.Remove(replyTo_CustomerReviewToOrder);
    }
    #endregion

    #region Sub Admin

    /// <summary>
    /// Returns one page of users with role data and the number of users matching the filter before
    /// paging.
    /// </summary>
    public async Task<(List<UserWithRoleDto>, int)> GetAllUsersWithRoleAsync(
       Expression<Func<User, bool>> filter,
       Func<IQueryable<User>, IOrderedQueryable<User>> orderBy,
       PaginationFilter validFilter,
       bool asNoTracking,
       CancellationToken cancellationToken)
    {
        IQueryable<User> query = _context.Users
                                     .Include(u => u.Role);


        if (filter != null)
            query = query.Where(filter);

        if (orderBy != null)
            query = orderBy(query);

        if (asNoTracking)
            query = query.AsNoTracking();

        // Counted before Skip and Take, so the total covers every matching user.
        var totalRecord = await query.CountAsync(cancellationToken);

        // PageNumber is 1-based: page 3 with size 10 skips 20 rows and takes 10. validFilter must
        // not be null.
        var data = await query
            .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
            .Take(validFilter.PageSize)
            .Select(u => new UserWithRoleDto
            {
                UserId = u.Id,
                UserName = u.Name,
                Email = u.Email,
                RoleId = u.RoleId,
                RoleName = u.Role.Name,
                Status = (int)u.Status,
                TimeZone = u.TimeZone
            })
            .ToListAsync(cancellationToken);

        return (data, totalRecord);
    }
    /// <summary>
    /// Returns one user with role data, or null when the id is not found or the optional filter
    /// excludes that user.
    /// </summary>
    public async Task<UserWithRoleDto> GetByUserWitRoleAsync(Guid userId, Func<IQueryable<User>, IQueryable<User>> filter = null, Func<IQueryable<User>, IOrderedQueryable<User>> orderBy = null, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        IQueryable<User> query = _context.Users.AsQueryable();

        if (asNoTracking)
            query = query.AsNoTracking();

        // The caller's filter is applied before the id match, so it can only narrow the result.
        if (filter != null)
            query = filter(query);

        if (orderBy != null)
            query = orderBy(query);

        query = query.Include(u => u.Role);

        return await query.Where(u => u.Id == userId)
                          .Select(user => new UserWithRoleDto
                          {
                              UserId = user.Id,
                              UserName = user.Name,
                              Email = user.Email,
                              RoleId = user.RoleId,
                              RoleName = user.Role.Name != null ? user.Role.Name : null,
                              Status = (int)user.Status,
                          })
                          .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// True when any user, after the optional filter, has the given role.
    /// </summary>
    public async Task<bool> HasGetUserWithRoleAsync(Guid roleId, CancellationToken cancellationToken = default, Func<IQueryable<User>, IQueryable<User>> filter = null, Func<IQueryable<User>, IOrderedQueryable<User>> orderBy = null, bool asNoTracking = true)
    {
        IQueryable<User> query = _context.Users.AsQueryable();

        if (asNoTracking)
            query = query.AsNoTracking();

        if (filter != null)
            query = filter(query);

        if (orderBy != null)
            query = orderBy(query);

        query = query.Include(u => u.Role);

        return await query.AnyAsync(u => u.RoleId == roleId, cancellationToken);
    }

    public async Task<bool> HasGetByEmailAsync(string email, CancellationToken cancellationToken)
    {
        // Untracked email existence check that loads no user.
        return await _context.Users.AsNoTracking().AnyAsync(u => u.Email == email, cancellationToken);
    }

    public async Task<Guid?> GetUserIdByRole(Guid RoleId, CancellationToken cancellationToken = default)
    {
        // Returns the first user holding the role, in no set order, so with several holders any
        // one of them may come back.
        var UserId = await _context.Users
           .AsNoTracking()
           .Where(u => u.RoleId == RoleId)
           .Select(user => user.Id)
           .FirstOrDefaultAsync(cancellationToken);
        return UserId;
    }
    #endregion

    #region User Details

    public async Task<UserDetail?> GetUserDetailsByIdAsync(Guid Userid, CancellationToken cancellationToken = default)
    {
        // Untracked, so edits to the returned detail are not saved. UpdateUserDetailsAsync reloads
        // the row by Id instead of relying on this instance.
        return await _context.UserDetails
            .AsNoTracking()
            .Where(u => u.UserId == Userid)
            .FirstOrDefaultAsync(cancellationToken);
    }



    public async Task AddUserDetailsAsync(UserDetail userDetail, CancellationToken cancellationToken = default)
    {
        // Saves at once, also committing anything else staged in the shared context.
        await _context.UserDetails.AddAsync(userDetail, cancellationToken);
        await _context.SaveChangesAsync(cancellationToken);
    }

    public async Task AddAdminNotificationsAsync(AdminNotification admin, CancellationToken cancellationToken = default)
    {
        // Saves at once, like AddUserDetailsAsync.
        await _context.AdminNotifications.AddAsync(admin, cancellationToken);
        await _context.SaveChangesAsync(cancellationToken);
    }
    public async Task UpdateUserDetailsAsync(UserDetail userDetail, CancellationToken cancellationToken = default)
    {

        // Loads the tracked row by its own Id, not by UserId, so the argument must carry the Id of
        // an existing row.
        var existing = await _context.UserDetails
            .FirstOrDefaultAsync(u => u.Id == userDetail.Id, cancellationToken);

        // A missing row throws InvalidOperationException instead of inserting a new one.
        if (existing == null)
            throw new InvalidOperationException($"UserDetail with Id '{userDetail.Id}' does not exist.");

        // Only City, State, Country, Phone and DeviceToken are copied; other fields on the
        // argument are ignored.
        existing.City = userDetail.City;
        existing.State = userDetail.State;
        existing.Country = userDetail.Country;
        existing.Phone = userDetail.Phone;
        existing.DeviceToken = userDetail.DeviceToken;

        // Update on an entity that is already tracked marks all of its properties modified, so
        // every column is written, not only the five copied.
        _context.UserDetails.Update(existing);

        // Saves immediately, including any other pending changes in the context.
        await _context.SaveChangesAsync(cancellationToken);
    }
    #endregion
}
