using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Extensions;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class CustomerRepository : GenericRepository<DataObject.Entities.Customer>, ICustomerRepository
    {
        #region Async Methods


        #region Fast Checks

        public async Task<(List<AddressVeiwModel>, int)> GetCustomerAddressesWithCountAsync(
                Expression<Func<CustomerAddress, bool>> queryFilter,
                Func<IQueryable<CustomerAddress>, IOrderedQueryable<CustomerAddress>> orderBy,
                PaginationFilter validFilter,
                bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            return await GetRecordsWithCountAsync<CustomerAddress, AddressVeiwModel>(
                    queryFilter,
                    orderBy,
                    address => address,
                    validFilter,
                    asNoTracking,
                    cancellationToken
                );
        }


        public async Task<(List<FavouriteKitchensViewModel>, int)> GetFavouriteKitchenAsync(Expression<Func<FavouriteKitchen, bool>> queryFilter, IOrderedQueryable<FavouriteKitchen> orderBy, PaginationFilter validFilter, bool asNoTracking = true,
                                                CancellationToken cancellationToken = default)
        {
            return await GetRecordsWithCountAsync<FavouriteKitchen, FavouriteKitchensViewModel>(
                   queryFilter,
                   null,
                   kitchen => kitchen,
                   validFilter,
                   asNoTracking,
                   cancellationToken
               );
        }


        public async Task<bool> GetAddressHasOrders(Guid AddressId, CancellationToken cancellationToken = default)
        {
            var addressOrders = await _context.Orders.Where(o => o.CustomerAddressId == AddressId).ToListAsync(cancellationToken);
            if (!addressOrders.Any()) return false;

            if (addressOrders.All(o => o.Status is Shared.Enums.GlobalEnums.OrderStatus.Completed or GlobalEnums.OrderStatus.Cancelled))
                return false;

            return true;
        }

        public async Task<CustomerOrderReview> GetOrderReviewAsync(Guid ReviewId, CancellationToken cancellationToken = default)
        {
            return await _context.CustomerOrderReviews.FirstOrDefaultAsync(r => r.Id == ReviewId, cancellationToken);
        }

        public async Task<bool> GetOrderReviewExistsAsync(Guid UserId, Guid OrderId, CancellationToken cancellationToken = default)
        {
            return await _context.CustomerOrderReviews.AsNoTracking().Include(c => c.Customer)
                                                  .AnyAsync(r => r.Customer.UserId == UserId && r.OrderId == OrderId, cancellationToken);
        }

        public async Task<CustomerRiderReview> GetRiderReviewAsync(Guid ReviewId, CancellationToken cancellationToken = default)
        {
            return await _context.CustomerRiderReviews.FirstOrDefaultAsync(r => r.Id == ReviewId, cancellationToken);
        }

        public async Task<bool> GetRiderReviewExistsAsync(Guid CustomerId, Guid OrderId, Guid RiderId, CancellationToken cancellationToken = default)
        {
            return await _context.CustomerRiderReviews
                                .AsNoTracking()
                                .AnyAsync(r => r.CustomerId == CustomerId && r.OrderId == OrderId && r.RiderId == RiderId, cancellationToken);
        }

#if OTHER_PROGRAM // stays out: another program's review model (KitchenRate, FoodRate, Note, Replay, Order.Num); built from Integrations/.../CustomerRepository.cs
        public async Task<(List<CustomerSideKitchenReviewsViewModel>, int)> GetKitchenReviewsAsync(Guid CustomerId, Expression<Func<CustomerOrderReview, bool>> queryFilter, Func<IQueryable<CustomerOrderReview>, IOrderedQueryable<CustomerOrderReview>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            return await GetRecordsWithCountAsync(
                    queryFilter,
                    orderBy,
                    kitchenReview => new CustomerSideKitchenReviewsViewModel()
                    {
                        CustomerEmail = kitchenReview.Customer.User.Email,
                        CustomerImage = kitchenReview.Customer.Image == null ? null : _objectStorageService.GetObject(kitchenReview.Customer.Image, Shared.GlobalConstants.ImageExpiryHours),
                        CustomerName = kitchenReview.Customer.User.Name,
                        OrderNum = kitchenReview.Order.Num,
                        CustomerNote = kitchenReview.Note,
                        KitchenRate = kitchenReview.KitchenRate,
                        KitchenReviewId = kitchenReview.Id,
                        ReviewResplay = kitchenReview.Replay,
                        ReviewDateTime = kitchenReview.CreatedAt,
                        FoodRate = kitchenReview.FoodRate,
                        CustomerNumberString = MaskPhoneNumber(kitchenReview.Customer.User.PhoneNumber),
                        IsMyReview = CustomerId == kitchenReview.Customer.Id
                    },
                    validFilter,
                    asNoTracking,
                    cancellationToken
                );
        }
#endif

#if OTHER_PROGRAM // stays out: another program's (Order.OrderAssignment, Type, Num, TotalPrice); built from CustomerRepository.PendingRiderReviews.cs
        public async Task<(List<CustomerRiderReviewViewModel>, int)> GetPendingReviewsToRdersAsync(Expression<Func<Order, bool>> queryFilter, Func<IQueryable<Order>, IOrderedQueryable<Order>> orderBy, PaginationFilter validFilter, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            return await GetRecordsWithCountAsync(
                    queryFilter,
                    orderBy,
                    order => new CustomerRiderReviewViewModel()
                    {
                        RiderId = order.OrderAssignment.RiderId,
                        KitchenName = order.Kitchen.Name,
                        OrderType = order.Type.ToString(),
                        OrderNum = order.Num,
                        Image = _objectStorageService.GetObject(order.Kitchen.Image, Shared.GlobalConstants.ImageExpiryHours),
                        Price = order.TotalPrice,
                        RiderEmail = order.OrderAssignment.Rider.User.Email,
                        RiderName = order.OrderAssignment.Rider.User.Name,
                        RiderNumberString = MaskPhoneNumber(order.OrderAssignment.Rider.User.PhoneNumber)
                    },
                    validFilter,
                    asNoTracking,
                    cancellationToken
                );
        }
#endif


        public async Task<(List<FavouriteFoodsViewModel>, int)> GetFavouriteFoodAsync(Expression<Func<FavouriteFood, bool>> queryFilter, IOrderedQueryable<FavouriteFood> orderBy, PaginationFilter validFilter, bool asNoTracking = true,
                                                CancellationToken cancellationToken = default)
        {
            return await GetRecordsWithCountAsync<FavouriteFood, FavouriteFoodsViewModel>(
                   queryFilter,
                   null,
                   food => food,
                   validFilter,
                   asNoTracking,
                   cancellationToken
               );
        }


        public async Task<bool> GetIsKitchenFavouriteAsync(Guid CustomerId, Guid KitchenId, CancellationToken cancellationToken = default)
        {
            return await _context.FavouriteKitchens.AnyAsync(k => k.CustomerId == CustomerId && k.KitchenId == KitchenId, cancellationToken);

        }


        public async Task<bool> GetIsFoodFavouriteAsync(Guid CustomerId, Guid FoodId, CancellationToken cancellationToken = default)
        {
            return await _context.FavouriteFoods.AnyAsync(k => k.CustomerId == CustomerId && k.FoodItemId == FoodId, cancellationToken);

        }


        public async Task<bool> GetCustomerHasAddressesAsync(Guid CustomerId, CancellationToken cancellationToken = default)
        {
            return await _context.CustomerAddresses.AnyAsync(k => k.CustomerId == CustomerId, cancellationToken);

        }



        public async Task<bool> GetCustomerAddressExistsAsync(Guid CustomerId, string LongitudeLatitude, CancellationToken cancellationToken = default)
        {
            return await _context.CustomerAddresses.AnyAsync(k => k.CustomerId == CustomerId && k.LongitudeLatitude == LongitudeLatitude, cancellationToken);
        }

        public async Task RemoveIsDefaultFromPreviousAddressesAsync(Guid customerId, CancellationToken cancellationToken = default)
        {
            var previousAddresses = await _context.CustomerAddresses
                                                    .Where(v => v.IsDefault && v.CustomerId == customerId)
                                                    .ToListAsync(cancellationToken);
            foreach (var item in previousAddresses)
            {
                item.IsDefault = false;
            }
        }


        /// <summary>
        /// Get A Customer with User Entity and Addresses Based on Customer Object Id
        /// </summary>
        /// <param name="customerId">The Id of the Customer</param>
        /// <param name="cancellationToken">Cancellation already implemented</param>
        /// <returns> A Customer Object</returns>
        public async Task<CustomerViewModel> GetCustomerAsync(Guid customerId, CancellationToken cancellationToken = default)
        {

            return await
                _context.Customers.Where(k => k.Id == customerId)
                                  .ApplyTracking(true)
                                  .ApplyInclude(k => k.User)
                                  .ApplyInclude(k => k.CustomerAddresses)
                                  .Select(k => new CustomerViewModel()
                                  {
                                      Id = k.Id,
                                      Name = k.User.Name,
                                      SolvonoNum = k.User.SolvonoNumber,
                                      Email = k.User.Email,
                                      Image = string.IsNullOrEmpty(k.Image) ? null : _objectStorageService.GetObject(k.Image, 30),
                                      PhoneNumber = k.PhoneNumber,
                                      JoiningDate = k.User.CreatedAt,
                                      OtpVerified = k.User.Is_SmsOtpVerified,
                                      BlockReason = k.BlockReason,
                                      Address = k.CustomerAddresses
                                                 .OrderByDescending(a => a.CreatedAt)
                                                 .Select(a => a.Address)
                                                 .FirstOrDefault() ?? "No Address Available",
                                      Status = k.User.Status
                                  }).FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<(List<CustomerViewModel>, int)> GetAllCustomersWithCountAsync(
                Expression<Func<Customer, bool>> queryFilter,
                Func<IQueryable<Customer>, IOrderedQueryable<Customer>> orderBy,
                PaginationFilter validFilter,
                bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            return await GetRecordsWithCountAsync<Customer, CustomerViewModel>(
                    queryFilter,
                    orderBy,
                    customer => customer,
                    validFilter,
                    asNoTracking,
                    cancellationToken
                );
        }



        /// <summary>
        /// Get A Customer with User Entity based on Customer Object Id
        /// </summary>
        /// <param name="customerId">The Id of the Customer</param>
        /// <param name="asNoTracking">using NotTracking By default True if you need to Moudle the data set it to false</param>
        /// <param name="cancellationToken">Cancellation already implemented</param>
        /// <returns> A Customer Object</returns>
        public async Task<Customer> GetCustomerWithUserAsync(Guid customerId, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            return asNoTracking
                   ? await _context.Customers
                                   .AsNoTracking()
                                   .Include(u => u.User)
                                   .FirstOrDefaultAsync(k => k.Id == customerId, cancellationToken)
                   : await _context.Customers
                                   .Include(u => u.User)
                                   .FirstOrDefaultAsync(k => k.Id == customerId, cancellationToken);
        }

        /// <summary>
        /// Get A Customer with User Entity based on User Object Id
        /// </summary>
        /// <param name="UserId">The Id of the User</param>
        /// <param name="asNoTracking">using NotTracking By default True if you need to Moudle the data set it to false</param>
        /// <param name="cancellationToken">Cancellation already implemented</param>
        /// <returns> A Customer Object</returns>
        public async Task<Customer> GetUserWithCustomerAsync(Guid UserId, bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            return asNoTracking
                    ? await _context.Customers
                                    .AsNoTracking()
                                    .Include(u => u.User)
                                    .FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken)

                    : await _context.Customers
                                   .Include(u => u.User)
                                   .FirstOrDefaultAsync(k => k.UserId == UserId, cancellationToken);
        }

        #endregion



        #endregion

        #region Not Async
        public async Task<(List<NotificationViewModel>, int)> GetNotificationsAsync(
                Expression<Func<AppCustomerNotification, bool>> queryFilter,
                Func<IQueryable<AppCustomerNotification>, IOrderedQueryable<AppCustomerNotification>> orderBy,
                PaginationFilter validFilter,
                bool asNoTracking = true, CancellationToken cancellationToken = default)
        {
            return await GetRecordsWithCountAsync<AppCustomerNotification, NotificationViewModel>(
                    queryFilter,
                    orderBy,
                    notification => notification,
                    validFilter,
                    asNoTracking,
                    cancellationToken
                );
        }


        /// <summary>
        /// Get A Customer Notification based on notification Object Id
        /// </summary>
        /// <param name="notificationId">The Id of the Notification</param>
        /// <param name="cancellationToken">Cancellation already implemented</param>
        /// <returns> A Notification Object</returns>
        public async Task<AppCustomerNotification> GetNotificationAsync(Guid notificationId, CancellationToken cancellationToken = default)
        {
            return await _context.AppCustomerNotifications.FirstOrDefaultAsync(n => n.Id == notificationId, cancellationToken);
        }
        #endregion

        public async Task<Guid[]> GetKitchensContainsFoodsAsync(CancellationToken cancellationToken)
        {
            return await _context.Kitchens
                        .Where(k => (k.User.Status == GlobalEnums.UserStatus.Active)
                                 && k.IsAvailable
                                 && k.Categories.Any(c => c.FoodItems.Any()))
                        .Select(k => k.Id)
                        .ToArrayAsync(cancellationToken);
        }

        public async Task<NotififyUsersViewModel> GetKitchenNotifyDetailsAsync(Guid kitchenId, CancellationToken cancellationToken = default)
        {
            return await _context.Kitchens
                                 .AsNoTracking().Include(k => k.User)
                                 .Where(k => k.Id == kitchenId)
                                 .Select(k => new NotififyUsersViewModel()
                                 {
                                     Email = k.User.Email,
                                     Send_Email = k.User.Send_Email,
                                     Send_Push = k.User.Send_Push,
                                     Send_SMS = k.User.Send_SMS,
                                     Name = k.Name,
                                     DeviceToken = k.DeviceToken
                                 })
                                 .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<NotififyUsersViewModel> GetCustomerNotifyDetailsAsync(Guid UserId, CancellationToken cancellationToken = default)
        {
            return await _context.Customers
                                 .AsNoTracking().Include(c => c.User)
                                 .Where(c => c.UserId == UserId)
                                 .Select(c => new NotififyUsersViewModel()
                                 {
                                     Email = c.User.Email,
                                     Send_Email = c.User.Send_Email,
                                     Send_Push = c.User.Send_Push,
                                     Send_SMS = c.User.Send_SMS,
                                     Name = c.User.Name,
                                     DeviceToken = c.DeviceToken
                                 })
                                 .FirstOrDefaultAsync(cancellationToken);
        }
    }
}
