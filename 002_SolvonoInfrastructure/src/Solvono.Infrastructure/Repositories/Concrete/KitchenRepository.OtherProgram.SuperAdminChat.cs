/*
 * Read-only queries for a super-admin view of one kitchen, both run through DbContext with EF Core
 * projections so only the selected columns are read. The chat-user query counts and lists the
 * kitchen's non-deleted users, optionally narrowed by a keyword on first name, last name or email,
 * then appends all users holding the super-admin role. The kitchen query projects one kitchen with
 * its address, first picture and its contact, payment, social and Xero fields into a view model.
 */
#region << Using >>

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solvono.DataObject.DTOs;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.SuperAdmin.Kitchen;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.EntityFrameworkCore;

#endregion

namespace Solvono.Infrastructure.Repositories.Concrete
{
    /// <summary>
    /// IKitchenRepository
    /// </summary>
    /// <remarks>Kitchen Repository</remarks>
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {
        #region << SuperAdmin - Chat >>

        /// <summary> GetKitchenChatUsers </summary>
        public async Task<(List<ChatUsersViewModel> Data, int TotalUsers)> SuperAdmin_GetKitchenChatUsers(Guid kitchenId, string searchKeyword)
        {
            // The query is not run yet; the same filtered query is reused below for both the count
            // and the list, so both see the same keyword filter.
            var query = DbContext.KitchenUsers
                .Where(ku => ku.KitchenId == kitchenId && !ku.IsDeleted);

            if (!string.IsNullOrEmpty(searchKeyword))
            {
                // Lowering both the keyword and the columns makes the match case-insensitive, so
                // "ann" matches a first name "Anna" or an email "ANN@x".
                searchKeyword = searchKeyword.ToLower();
                query = query.Where(ku =>
                    ku.SolvonoUser!.FirstName.ToLower().Contains(searchKeyword) ||
                    ku.SolvonoUser!.LastName.ToLower().Contains(searchKeyword) ||
                    ku.SolvonoUser.Email!.ToLower().Contains(searchKeyword));
            }

            // The total counts only the matching kitchen users. With 3 matches and 2 super-admins,
            // the returned list holds 5 entries but the total is 3.
            var totalUsers = await query.CountAsync();

            var kitchenUsers = await query
                .Select(ku => new ChatUsersViewModel
                {
                    UserId = ku.SolvonoUserId,
                    FirstName = ku.SolvonoUser!.FirstName,
                    LastName = ku.SolvonoUser.LastName,
                    Role = ku.RoleType,
                    ProfilePicture = ku.SolvonoUser.ProfilePicture != null ? new FileDownloadViewModel
                    {
                        FileName = ku.SolvonoUser.ProfilePicture.FileName,
                        Url = ku.SolvonoUser.ProfilePicture.Url,
                    } : null,
                })
                .OrderBy(ku => ku.FirstName)
                .ToListAsync();

            // Super-admins are not filtered by kitchen or keyword. Their Role comes from their
            // engagement's employment type instead of a kitchen role type.
            var superAdmins = await DbContext.SolvonoUsers
                .Where(ku => ku.Role == Shared.Infra.StaticData.UserRoles.SuperAdmin)
                .Select(ku => new ChatUsersViewModel
                {
                    UserId = ku.Id,
                    FirstName = ku.FirstName,
                    LastName = ku.LastName,
                    Role = ku.Engagement!.EmploymentType,
                    ProfilePicture = ku.ProfilePicture != null ? new FileDownloadViewModel
                    {
                        FileName = ku.ProfilePicture.FileName,
                        Url = ku.ProfilePicture.Url,
                    } : null,
                })
                .OrderBy(ku => ku.FirstName)
                .ToListAsync();

            // Appending after both sorts keeps kitchen users first and super-admins last, each
            // group ordered by first name on its own. Nothing removes duplicates, so a super-admin
            // who is also a kitchen user appears in both groups.
            kitchenUsers.AddRange(superAdmins);

            return (kitchenUsers, totalUsers);
        }

        /// <summary> SuperAdmin_GetKitchenById </summary>
        public async Task<KitchenViewModel?> SuperAdmin_GetKitchenById(Guid kitchenId, CancellationToken cancellationToken)
        {
            // The projection runs in the database. KitchenPicture becomes the first picture's name
            // and URL, or null when the kitchen has no pictures.
            var kitchenQuery = DbContext.Kitchens
                .Where(k => k.Id == kitchenId)
                .Select(k => new KitchenViewModel
                {
                    Id = k.Id,
                    KitchenName = k.KitchenName,
                    KitchenStatus = k.KitchenStatus,
                    BusinessType = k.BusinessType,
                    Email = k.Email,
                    CountryCode = k.CountryCode,
                    PhoneNumber = k.PhoneNumber,
                    Address = k.Address,
                    KitchenAddress = new KitchenAddressViewModel
                    {
                        Id = k.KitchenAddress!.Id,
                        Address1 = k.KitchenAddress.Address1,
                        Address2 = k.KitchenAddress.Address2,
                        Address3 = k.KitchenAddress.Address3,
                        Country = k.KitchenAddress.Country,
                        State = k.KitchenAddress.State,
                        City = k.KitchenAddress.City,
                        Postcode = k.KitchenAddress.Postcode
                    },
                    KitchenPicture = k.KitchenPicture!.FirstOrDefault() == null ? null :
                        new FileDownloadViewModel
                        {
                            FileName = k.KitchenPicture!.First().FileName,
                            Url = k.KitchenPicture!.First().Url
                        },
                    AccountPayableContactName = k.AccountPayableContactName,
                    AccountPayableContactNumber = k.AccountPayableContactNumber,
                    AccountPayableContactEmail = k.AccountPayableContactEmail,
                    HstNumber = k.HstNumber,
                    SquareLink = k.SquareLink,
                    SquareLocationId = k.SquareLocationId,
                    StripeLink = k.StripeLink,
                    Website = k.Website,
                    Instagram = k.Instagram,
                    Facebook = k.Facebook,
                    Twitter = k.Twitter,
                    NoOfDaysAllowedToOrderBefore = k.NoOfDaysAllowedToOrderBefore,
                    XeroAPIClientId = k.XeroAPIClientId,
                    XeroAPIClientSecret = k.XeroAPIClientSecret,
                    LogoUrl = k.LogoUrl
                });

            // Returns null when no kitchen has this id. The cancellation token is passed only
            // here, at the point where the query actually executes.
            return await kitchenQuery.FirstOrDefaultAsync(cancellationToken);
        }

        #endregion
    }
}
