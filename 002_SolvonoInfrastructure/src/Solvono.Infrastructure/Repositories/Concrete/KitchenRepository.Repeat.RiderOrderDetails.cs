/*
 * Builds the notification details a rider sees for one order, projecting the order with its
 * kitchen, kitchen area, customer name, destination area and schedule into a view model in a
 * single query. The first method returns only that projection. The second also carries the order
 * and customer ids, then runs further queries over up to three reviews that customer wrote in the
 * customer role, computing per-star counts, an average and the comment list. It finishes with a
 * price, delivery fee and total breakdown. Both methods return null when no order has the given
 * id.
 */
using Solvono.Core;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs;
using Solvono.DataObject.Entities;
using Solvono.DataObject.Enums;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.DTOs.Admin.Banner;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Net.Http.Headers;
using System.Net.Http;
using Solvono.Infrastructure.Twilio;
using Solvono.Shared;
using System.Linq.Expressions;
using Solvono.DataObject.DTOs.Admin.Customer;
using Solvono.DataObject.DTOs.Admin.Admin;
using File = System.IO.File;
using Microsoft.Extensions.Hosting;
using Solvono.DataObject.DTOs.Admin.Kitchen;
using Solvono.Infrastructure.Repositories.Concrete.Admin;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.Infrastructure.Repositories.Concrete.Kitchen;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class KitchenRepository : GenericRepository<Kitchen>, IKitchenRepository
    {

        /// <summary>
        /// OrderWay takes the first branch that matches. A Way order with an examination price
        /// image is 1 even when it has items, a Way order with no items is 2, a Way order with
        /// items is 3, Refund or Exchange is 4, and any other type is 5.
        /// </summary>
        public async Task<OrderNotificationDetailsViewModel?> GetOrderNotificationDetailsForRider(Guid OrderId, CancellationToken cancellationToken)
        {
            return await DbContext.Orders.Where(a => a.Id == OrderId).Select(x => new OrderNotificationDetailsViewModel
            {
                OrderCode = x.OrderCode,
                ArabicOrderCode = x.ArabicOrderCode,
                KitchenName = x.Kitchen.Name,
                KitchenArabicName = x.Kitchen.ArabicName,
                KitchenLocation = x.Kitchen.Area.Name,
                KitchenArabicLocation = x.Kitchen.Area.ArabicName,
                CustomerName = x.Customer!.Account.Name,
                OrderDestLocation = x.CustomerAddress!.Area.Name,
                OrderDestArabicLocation = x.CustomerAddress!.Area.ArabicName,
                OrderType = x.Type,
                OrderPaymentType = x.PayBy,
                ActualOrderValueFromCustomer = x.Price,
                ShowOrderPrice = x.ShowOrderPrice,
                StepStatus = x.StepStatus,
                IsInstant = x.Schedule.Instant,
                ScheduleStartFrom = x.Schedule.StartFrom,
                OrderWay = x.Type == OrderType.Way && !string.IsNullOrWhiteSpace(x.ExaminationPriceImg) ? 1 :
                        x.Type == OrderType.Way && (x.Items == null || x.Items.Count == 0) ? 2 :
                        x.Type == OrderType.Way && x.Items.Count > 0 ? 3 :
                        x.Type == OrderType.Refund || x.Type == OrderType.Exchange ? 4 :
                            5
            }).FirstOrDefaultAsync(cancellationToken);
        }
        /// <summary>
        /// Uses the same projection and OrderWay rules as the method above, adding Id and
        /// CustomerId; CustomerId is what the review lookup below filters on.
        /// </summary>
        public async Task<RiderOrderNotificationDetailsViewModel?> GetOrderNotificationDetailsForRider2(Guid OrderId, CancellationToken cancellationToken)
        {
            var orderDetails = await DbContext.Orders
                .Where(a => a.Id == OrderId)
                .Select(x => new RiderOrderNotificationDetailsViewModel
                {
                    Id = x.Id,
                    OrderCode = x.OrderCode,
                    ArabicOrderCode = x.ArabicOrderCode,
                    KitchenName = x.Kitchen.Name,
                    KitchenArabicName = x.Kitchen.ArabicName,
                    KitchenLocation = x.Kitchen.Area.Name,
                    KitchenArabicLocation = x.Kitchen.Area.ArabicName,
                    CustomerName = x.Customer!.Account.Name,
                    OrderDestLocation = x.CustomerAddress!.Area.Name,
                    OrderDestArabicLocation = x.CustomerAddress!.Area.ArabicName,
                    OrderType = x.Type,
                    OrderPaymentType = x.PayBy,
                    ActualOrderValueFromCustomer = x.Price,
                    ShowOrderPrice = x.ShowOrderPrice,
                    StepStatus = x.StepStatus,
                    IsInstant = x.Schedule.Instant,
                    ScheduleStartFrom = x.Schedule.StartFrom,
                    OrderWay = x.Type == OrderType.Way && !string.IsNullOrWhiteSpace(x.ExaminationPriceImg) ? 1 :
                               x.Type == OrderType.Way && (x.Items == null || x.Items.Count == 0) ? 2 :
                               x.Type == OrderType.Way && x.Items.Count > 0 ? 3 :
                               x.Type == OrderType.Refund || x.Type == OrderType.Exchange ? 4 : 5,
                    CustomerId = x.CustomerId
                })
                .FirstOrDefaultAsync(cancellationToken);

            // Returning here keeps the review and payment queries from running for an order id
            // that does not exist.
            if (orderDetails == null) { return null; }

            // This query is only composed here and is not run yet. Any, both GroupBy queries,
            // CountAsync and the review Select below each send their own database query over these
            // rows.
            var reviews = DbContext.CustomerOrderReviews
                .Where(x => x.CustomerId == orderDetails.CustomerId && x.ReviewerRole == ReviewerRole.Customer)
                .Take(3);

            // With at least one review, ratingCount below is positive, so the average never
            // divides by zero.
            if (reviews.Any())
            {
                // Counts reviews per star value. For example, star values 5, 5 and 3 give the
                // groups {5: 2} and {3: 1}.
                var ratingCountsByStars = await reviews
                        .GroupBy(x => x.RatingStars)
                        .Select(g => new CountByRatingStarsViewModel
                        {
                            RatingStars = g.Key,
                            Count = g.Count()
                        })
                        .ToListAsync(cancellationToken);

                // Each group's key times its count, summed, equals the sum of the star values.
                // With the example above this is 5×2 + 3×1 = 13.
                var totalRating = await reviews
                    .GroupBy(x => x.RatingStars)
                    .Select(g => g.Key * g.Count())
                    .SumAsync(cancellationToken);

                var ratingCount = await reviews.CountAsync(cancellationToken);
                // The cast makes this a decimal division, so 13 stars over 3 reviews gives about
                // 4.33.
                var averageRating = (decimal)totalRating / ratingCount;

                // OrdersCount holds the number of reviews counted here, which is at most three,
                // not the customer's total order count.
                var customerGeneralRating = new CustomerGeneralRatingViewModel
                {
                    AverageRating = averageRating,
                    OrdersCount = ratingCount,
                    RatingCount = ratingCountsByStars
                };

                // Reads the same review rows again, returning the reviewer's account name and the
                // comment for each one.
                var orderRating = new OrderKitchenRatingViewModel
                {
                    CustomerRating = customerGeneralRating,
                    OrderReviews = reviews.Select(x => new CustomerOrderReviewResponseViewModel
                    {
                        CustomerName = x.Customer.Account.Name,
                        Comment = x.Comment,
                    }).ToList()
                };

                // KitchenRating is only assigned when reviews exist; otherwise it keeps the view
                // model's default value.
                orderDetails.KitchenRating = orderRating;
            }

            // Three separate queries each read the same order again. TotalAmount is ActualPrice
            // plus DeliveryCost, so an actual price of 40 with a delivery cost of 5 gives 45.
            orderDetails.Payment = new OrderPaymentViewModel
            {
                TotalAmount = await DbContext.Orders.Where(a => a.Id == OrderId).Select(x => x.ActualPrice + x.DeliveryCost).FirstOrDefaultAsync(),
                OrderPrice = await DbContext.Orders.Where(a => a.Id == OrderId).Select(x => x.ActualPrice).FirstOrDefaultAsync(),
                DeliveryFee = await DbContext.Orders.Where(a => a.Id == OrderId).Select(x => x.DeliveryCost).FirstOrDefaultAsync(),
            };

            return orderDetails;
        }
    }
}
