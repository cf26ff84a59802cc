/*
 * Checks three kitchen repository queries against the database through the application's service
 * container. Each test opens its own scope, seeds rows through the scoped ApplicationDbContext,
 * and resolves IKitchenRepository from that scope. Every test also adds rows the query must leave
 * out, such as another kitchen's orders or wallet, or an order with no request.
 */
using Microsoft.Extensions.DependencyInjection;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Constants;
using Solvono.Shared.Models.Pagination;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    [Collection(SolvonoCollection.Name)]
    public class KitchenRepositoryTests(SolvonoFactory factory)
    {
        /// <summary>
        /// Creates an active customer-role user and its Customer together; the User hangs off the
        /// navigation property, so one Add and one save store both.
        /// </summary>
        private static Customer AddCustomer(ApplicationDbContext context)
        {
            var user = new User
            {
                Name = TestData.Unique("customer"),
                Email = TestData.Unique("customer") + "@test.local",
                RoleId = SolvonoInitialData.SolvonoRoles.Customer_Role_Key,
                Status = UserStatus.Active,
                TimeZone = "UTC",
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            var customer = new Customer { User = user, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            context.Customers.Add(customer);
            context.SaveChanges();
            return customer;
        }

        /// <summary>
        /// Saves at once, so the returned order already has its database id when the caller uses
        /// it.
        /// </summary>
        private static Order AddOrder(ApplicationDbContext context, Kitchen kitchen, Customer customer, OrderStatus status)
        {
            var order = new Order { KitchenId = kitchen.Id, CustomerId = customer.Id, Status = status, InvoiceNo = TestData.Unique("inv"), CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            context.Orders.Add(order);
            context.SaveChanges();
            return order;
        }

        [Fact]
        public async Task DashboardCounts_AcceptedOrdersAreNew_OrdersInTheKitchenAreActive_OnlyTheOwnersKitchen()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var kitchen = TestData.AddKitchen(context);
            var other = TestData.AddKitchen(context);
            var customer = AddCustomer(context);
            // Nine orders for the owner's kitchen. The two Accepted orders are the expected New
            // count. Four of the other seven statuses make up the expected Active count, and the
            // rest must be left out.
            foreach (var status in new[] { OrderStatus.Accepted, OrderStatus.Accepted, OrderStatus.InQueue, OrderStatus.Preparing, OrderStatus.Ready,
                                           OrderStatus.WaitingForPickup, OrderStatus.Pending, OrderStatus.Delivered, OrderStatus.Cancelled })
                AddOrder(context, kitchen, customer, status);
            // Orders on the second kitchen; if the query ignored the owner, New would read 3
            // instead of 2.
            AddOrder(context, other, customer, OrderStatus.Accepted);
            AddOrder(context, other, customer, OrderStatus.Preparing);

            // The query is keyed by the kitchen's owning user id, not by the kitchen id.
            var counts = await scope.ServiceProvider.GetRequiredService<IKitchenRepository>().GetDashboardActiveAndNewOrdersAsync(kitchen.UserId);

            Assert.Equal(2, counts.New);
            Assert.Equal(4, counts.Active);
        }

        [Fact]
        public async Task TimeRequest_ExistsOnlyWhilePendingAndNotExpired()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var repository = scope.ServiceProvider.GetRequiredService<IKitchenRepository>();
            var kitchen = TestData.AddKitchen(context);
            var customer = AddCustomer(context);
            var fresh = AddOrder(context, kitchen, customer, OrderStatus.Preparing);
            var expired = AddOrder(context, kitchen, customer, OrderStatus.Preparing);
            var answered = AddOrder(context, kitchen, customer, OrderStatus.Preparing);
            var none = AddOrder(context, kitchen, customer, OrderStatus.Preparing);

            // Created five minutes ago with a ten-minute expiry, so it is still open.
            await repository.CreateOrderTimeRequestAsync(new OrderTimeRequest { OrderId = fresh.Id, Status = Status.Pending, ExpiryTime = TimeSpan.FromMinutes(10), CreatedAt = DateTime.UtcNow.AddMinutes(-5) });
            // Created eleven minutes ago with the same expiry, so it lapsed a minute ago while
            // still Pending.
            await repository.CreateOrderTimeRequestAsync(new OrderTimeRequest { OrderId = expired.Id, Status = Status.Pending, ExpiryTime = TimeSpan.FromMinutes(10), CreatedAt = DateTime.UtcNow.AddMinutes(-11) });
            // Unexpired but Active rather than Pending, so only the status rule can make the check
            // false.
            await repository.CreateOrderTimeRequestAsync(new OrderTimeRequest { OrderId = answered.Id, Status = Status.Active, ExpiryTime = TimeSpan.FromMinutes(10), CreatedAt = DateTime.UtcNow });
            await repository.SaveChangesAsync();

            Assert.True(await repository.GetTimeRequestExistsAsync(fresh.Id));
            Assert.False(await repository.GetTimeRequestExistsAsync(expired.Id));
            Assert.False(await repository.GetTimeRequestExistsAsync(answered.Id));
            // An order with no request at all must also read as false.
            Assert.False(await repository.GetTimeRequestExistsAsync(none.Id));
        }

        [Fact]
        public async Task WalletHistory_IsFilteredCountedAndPaged_WithTheTransactionDate()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var kitchen = TestData.AddKitchen(context);
            var otherKitchen = TestData.AddKitchen(context);
            var wallet = new Wallet { UserId = kitchen.UserId, IsActive = true, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            var otherWallet = new Wallet { UserId = otherKitchen.UserId, IsActive = true, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            // Transaction i is dated i days after this fixed day, so the expected dates are exact.
            var day = new DateTime(2025, 1, 1, 12, 0, 0);
            for (int i = 0; i < 5; i++)
                wallet.WalletTransactions = [.. wallet.WalletTransactions ?? [], new WalletTransaction { Amount = i + 1, Description = $"t{i}", TransactionType = TransactionType.Credit, Status = TransactionStatus.Completed, TransactionDate = day.AddDays(i), UpdatedAt = day }];
            otherWallet.WalletTransactions = [new WalletTransaction { Amount = 99, Description = "other", TransactionType = TransactionType.Credit, TransactionDate = day, UpdatedAt = day }];
            context.Wallets.AddRange(wallet, otherWallet);
            await context.SaveChangesAsync();

            // Newest first gives t4, t3, t2, t1, t0. A page of two skips t4 and t3 and returns t2
            // and t1. The total still counts all five of this wallet's rows and not the other
            // wallet's.
            var (page, total) = await scope.ServiceProvider.GetRequiredService<IKitchenRepository>().GetWalletHistoryAsync(
                t => t.Wallet.UserId == kitchen.UserId, q => q.OrderByDescending(t => t.TransactionDate), new PaginationFilter(2, 2));

            Assert.Equal(5, total);
            Assert.Equal(new[] { "t2", "t1" }, page.Select(t => t.Description));
            // CreatedAt must carry each row's TransactionDate: day plus 2, then day plus 1.
            Assert.Equal(new[] { day.AddDays(2), day.AddDays(1) }, page.Select(t => t.CreatedAt));
            Assert.All(page, t => Assert.Equal(TransactionType.Credit, t.Type));
        }
    }
}
