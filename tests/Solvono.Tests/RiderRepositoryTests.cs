/*
 * Checks the rider repository against the database that the shared factory sets up. Each test
 * opens a service scope, seeds rows through the ApplicationDbContext resolved from it, resolves
 * IRiderRepository from the same scope and compares what the repository returns with the seeded
 * data. AddRider and AddOrder save at once, so the keys they return can go straight into later
 * rows and filters. Each repository call is given ids or filters for the rows its test made, which
 * keeps rows from other tests in the collection out of the expected counts.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Constants;
using Solvono.Shared.Models.Pagination;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    // RiderRepository as registered by the program's start, against the real database
    [Collection(SolvonoCollection.Name)]
    public class RiderRepositoryTests(SolvonoFactory factory)
    {
        /// <summary>
        /// Services come from the test's own scope, so the context used for seeding and the
        /// repository under test share one scope. GetRequiredService throws if the type is not
        /// registered.
        /// </summary>
        private static T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

        /// <summary>
        /// Seeds one rider with a rider-role user and saves immediately, so the returned Rider
        /// already carries Id and UserId for later filters. Only the defaults (available, Active)
        /// are expected to make a rider available, so turning off either parameter builds an
        /// unavailable rider.
        /// </summary>
        private static Rider AddRider(ApplicationDbContext context, bool isAvailable = true, UserStatus status = UserStatus.Active)
        {
            var user = new User
            {
                Name = TestData.Unique("rider"),
                Email = TestData.Unique("rider") + "@test.local",
                RoleId = SolvonoInitialData.SolvonoRoles.Rider_Role_Key,
                Status = status,
                TimeZone = "UTC",
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            // The user is attached through the navigation, so the single SaveChanges inserts both
            // rows and links the rider to its user.
            var rider = new Rider { User = user, IsAvailable = isAvailable, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            context.Riders.Add(rider);
            context.SaveChanges();
            return rider;
        }

        /// <summary>
        /// Seeds one order for the given kitchen and rider and saves it. updatedAt sets the order's
        /// age for newest-first checks, and rating fills OrderRating, with null leaving the order
        /// unrated. The rider is linked by key only, so it must already be saved.
        /// </summary>
        private static Order AddOrder(ApplicationDbContext context, Kitchen kitchen, Rider rider, OrderStatus status, DateTime? updatedAt = null, double? rating = null)
        {
            // Name ("customer") and FirstName plus LastName ("Test Customer") differ, so tests can
            // tell which one a read model shows. Rider order lists are expected to show the first
            // and last name, while the current-order view shows Name.
            var customerUser = new User
            {
                Name = "customer", FirstName = "Test", LastName = "Customer",
                Email = TestData.Unique("customer") + "@test.local",
                RoleId = SolvonoInitialData.SolvonoRoles.Customer_Role_Key,
                CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow
            };
            // The kitchen and a new Customer are set as navigations, so saving inserts the
            // customer and its user in the same SaveChanges as the order. GrandTotal and
            // DeliveryFee are fixed values that no test checks.
            var order = new Order
            {
                Kitchen = kitchen,
                Customer = new Customer { User = customerUser },
                RiderId = rider.Id,
                InvoiceNo = TestData.Unique("INV"),
                Status = status,
                GrandTotal = 20,
                DeliveryFee = 3,
                OrderRating = rating,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = updatedAt ?? DateTime.UtcNow
            };
            context.Orders.Add(order);
            context.SaveChanges();
            return order;
        }

        /// <summary>
        /// The rider gets three orders: Completed rated 4, Cancelled rated 2, and escalated with no
        /// rating. A fourth order belongs to a second rider and must stay out of every result.
        /// </summary>
        [Fact]
        public async Task RiderOrders_ArePagedAndCounted_FlagReportedOnes_AndDashboardCountsCompletedAsDeliveredAndCancelledAsRejected()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var kitchen = TestData.AddKitchen(context);
            var rider = AddRider(context);
            var completed = AddOrder(context, kitchen, rider, OrderStatus.Completed, rating: 4);
            AddOrder(context, kitchen, rider, OrderStatus.Cancelled, rating: 2);
            var reported = AddOrder(context, kitchen, rider, OrderStatus.EscalatedDieSupport);
            AddOrder(context, kitchen, AddRider(context), OrderStatus.Completed);
            var repository = Get<IRiderRepository>(scope);

            // Page 1 of size 2 over the rider's three orders yields two rows, while total still
            // counts all three. The second call, with size 10, returns all three for the per-order
            // checks.
            var (page, total) = await repository.GetRiderOrdersAsync(o => o.RiderId == rider.Id, null, new PaginationFilter(1, 2));
            var (all, _) = await repository.GetRiderOrdersAsync(o => o.RiderId == rider.Id, null, new PaginationFilter(1, 10));

            Assert.Equal(3, total);
            Assert.Equal(2, page.Count);
            // Only the order with status EscalatedDieSupport is expected to carry IsReported.
            Assert.Equal(new[] { reported.Id }, all.Where(o => o.IsReported).Select(o => o.Id));
            // Status comes back as the enum member's name in text.
            Assert.Equal("Completed", all.Single(o => o.Id == completed.Id).Status);
            Assert.Equal("Test Customer", all.Single(o => o.Id == completed.Id).Customer.Name);

            var counts = await repository.GetDashboardCountsAsync(rider.Id);
            // Completed counts as delivered and Cancelled as rejected. TotalRequests counts all
            // three of the rider's orders, including the escalated one.
            Assert.Equal((1, 1, 3), (counts.Delivered, counts.Rejected, counts.TotalRequests));
            // The expected rating is (4 + 2) / 2 = 3, so the unrated escalated order is left out
            // of the average rather than counted as zero.
            Assert.Equal(3, await repository.GetRiderRatingAsync(rider.Id, default));
        }

        /// <summary>
        /// Only ReadyForPickup and OutForDelivery orders of this rider count as current. The
        /// Completed order has the latest UpdatedAt yet must be skipped.
        /// </summary>
        [Fact]
        public async Task CurrentOrders_AreTheRidersOwnReadyOrOutForDeliveryOnes_NewestFirst()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var kitchen = TestData.AddKitchen(context);
            var rider = AddRider(context);
            var ready = AddOrder(context, kitchen, rider, OrderStatus.ReadyForPickup, DateTime.UtcNow.AddMinutes(-10));
            var onTheWay = AddOrder(context, kitchen, rider, OrderStatus.OutForDelivery, DateTime.UtcNow);
            var done = AddOrder(context, kitchen, rider, OrderStatus.Completed, DateTime.UtcNow.AddMinutes(5));
            var othersOrder = AddOrder(context, kitchen, AddRider(context), OrderStatus.OutForDelivery);
            var repository = Get<IRiderRepository>(scope);

            // onTheWay (updated now) is newer than ready (updated ten minutes earlier), and done
            // (five minutes later) is excluded by its status. The newest current order is
            // therefore onTheWay.
            var current = await repository.GetCurrentOrderAsync(rider.Id);
            Assert.Equal(onTheWay.InvoiceNo, current.OrderNumber);
            Assert.Equal(kitchen.Name, current.Store.StoreName);
            // FullName is the user's Name, "customer", not the "Test Customer" built from first
            // and last name.
            Assert.Equal("customer", current.Customer.FullName);

            // Looked up by id, a current order is found even when it is not the newest one.
            // CustomerOrderIdentifier holds the order's Guid as text.
            Assert.Equal(ready.Id.ToString(), (await repository.GetCurrentOrderByIdAsync(rider.Id, ready.Id)).CustomerOrderIdentifier);
            // A Completed order, another rider's order and a rider with no orders each give null
            // rather than an error.
            Assert.Null(await repository.GetCurrentOrderByIdAsync(rider.Id, done.Id));
            Assert.Null(await repository.GetCurrentOrderByIdAsync(rider.Id, othersOrder.Id));
            Assert.Null(await repository.GetCurrentOrderAsync(AddRider(context).Id));
        }

        [Fact]
        public async Task ActiveOrders_FollowTheRidersPickedIds_AndARemovedIdLeavesTheOthers()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var kitchen = TestData.AddKitchen(context);
            var rider = AddRider(context);
            var first = AddOrder(context, kitchen, rider, OrderStatus.OutForDelivery);
            var second = AddOrder(context, kitchen, rider, OrderStatus.ReadyForPickup);
            // The pick list is a comma-separated string of order ids. It is set on the entity
            // object without saving, and RemoveOrderPickId below edits this same instance.
            rider.OrderPickIds = $"{first.Id},{second.Id}";
            var repository = Get<IRiderRepository>(scope);

            // Tracking returns one entry per requested id in no fixed order, so both id lists are
            // sorted before they are compared.
            var tracked = await repository.GetMultipleTrackOrdersAsync([first.Id, second.Id], default);
            Assert.Equal(new[] { first.Id, second.Id }.Order(), tracked.Select(t => t.Id).Order());
            Assert.All(tracked, t => Assert.Equal(kitchen.Name, t.Store.StoreName));

            repository.RemoveOrderPickId(rider, first.Id);
            // Removing the first of two ids leaves only the second id, with no separator left
            // over.
            Assert.Equal(second.Id.ToString(), rider.OrderPickIds);
            // The appended " not-a-guid" entry, with its leading space, does not parse as a Guid.
            // It is skipped, and the valid id before it is still found.
            Assert.Equal(new[] { second.Id }, (await repository.GetOrdersByOrderIdsAsync(rider.OrderPickIds + ", not-a-guid")).Select(o => o.Id));
            // Input that holds only whitespace yields an empty list.
            Assert.Empty(await repository.GetOrdersByOrderIdsAsync(" "));
        }

        [Fact]
        public async Task RiderIsAvailable_OnlyWhenTheUserIsActiveAndTheRiderIsMarkedAvailable()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var repository = Get<IRiderRepository>(scope);

            // A default rider is available. Clearing IsAvailable or giving the user a Blocked
            // status each makes the rider unavailable.
            Assert.True(await repository.IsRiderAvailableAsync(AddRider(context).Id));
            Assert.False(await repository.IsRiderAvailableAsync(AddRider(context, isAvailable: false).Id));
            Assert.False(await repository.IsRiderAvailableAsync(AddRider(context, status: UserStatus.Blocked).Id));
        }

        [Fact]
        public async Task WalletHistory_IsFilteredOrderedNewestFirstAndPaged()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var rider = AddRider(context);
            // day is midnight ten days ago. The five transactions fall at noon on day+0 through
            // day+4, with amounts 10 to 14.
            var day = DateTime.UtcNow.Date.AddDays(-10);
            var wallet = new Wallet
            {
                UserId = rider.UserId, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
                WalletTransactions = Enumerable.Range(0, 5).Select(i => new WalletTransaction
                {
                    Amount = 10 + i,
                    TransactionDate = day.AddDays(i).AddHours(12),
                    TransactionType = TransactionType.Withdrawal,
                    Status = TransactionStatus.Completed,
                    UpdatedAt = DateTime.UtcNow
                }).ToList()
            };
            context.Wallets.Add(wallet);
            await context.SaveChangesAsync();

            // The filter keeps days 1 to 4, so total is 4 (amounts 11 to 14). Newest first, that
            // order is 14, 13, 12, 11, and page 2 of size 3 skips three rows, leaving only 11,
            // dated day+1 at noon.
            var (items, total) = await Get<IRiderRepository>(scope).GetWalletHistoryAsync(
                t => t.Wallet.UserId == rider.UserId && t.TransactionDate.Date >= day.AddDays(1) && t.TransactionDate.Date <= day.AddDays(4),
                q => q.OrderByDescending(t => t.TransactionDate),
                new PaginationFilter(2, 3));

            Assert.Equal(4, total);
            var only = Assert.Single(items);
            Assert.Equal(11m, only.Amount);
            // The view's CreatedDate carries the transaction's TransactionDate.
            Assert.Equal(day.AddDays(1).AddHours(12), only.CreatedDate);
            Assert.Equal((TransactionType.Withdrawal, TransactionStatus.Completed, wallet.Id), (only.Type, only.Status, only.WalletId));
        }

        [Fact]
        public async Task KitchenServiceFees_ComeFromTheNearestActiveGeofenceContainingTheKitchen()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            // A spot of its own, so geofences of other tests are far away
            var lat = Random.Shared.Next(-60, 60) + Random.Shared.NextDouble();
            // Latitude and longitude each take a random whole part plus a fraction, placing this
            // test's zones at a point of their own.
            var lon = Random.Shared.Next(-170, 170) + Random.Shared.NextDouble();
            var kitchen = TestData.AddKitchen(context);
            // Invariant formatting keeps "." as the decimal mark in any culture, so the comma only
            // separates the two numbers, with latitude written first.
            kitchen.LongitudeLatitude = FormattableString.Invariant($"{lat},{lon}");
            // a square zone around a centre offset from the kitchen
            Geofence Zone(double dLat, double dLon, double half, decimal riderCommission, Status status = Status.Active) => new Geofence
            {
                Name = TestData.Unique("zone"), Status = status, RiderCommission = riderCommission, KitchenCommission = 2, ServiceFeeCommission = riderCommission + 1,
                UserId = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key, CreatedAt = DateTime.UtcNow,
                Coordinates = [new Coordinate { Lattitude = lat + dLat - half, Longitude = lon + dLon - half }, new Coordinate { Lattitude = lat + dLat - half, Longitude = lon + dLon + half },
                    new Coordinate { Lattitude = lat + dLat + half, Longitude = lon + dLon + half }, new Coordinate { Lattitude = lat + dLat + half, Longitude = lon + dLon - half }]
            };
            // holding the kitchen: 7 (far centre), 5 (near centre), 9 (inactive); not holding it: 13 (nearest centre, north-east), 11 (south-west)
            context.Geofences.AddRange(Zone(0.05, 0.05, 0.1, 7), Zone(0, 0, 0.02, 9, Status.Inactive), Zone(0.01, 0.01, 0.02, 5), Zone(0.004, 0.004, 0.002, 13), Zone(-0.01, -0.01, 0.005, 11));
            // As offsets from the kitchen on both axes, the 7 zone spans −0.05 to 0.15 and the 5
            // zone spans −0.01 to 0.03, so both hold offset 0. The 13 zone spans 0.002 to 0.006
            // and the 11 zone −0.015 to −0.005, so neither does.
            await context.SaveChangesAsync();
            var repository = Get<IRiderRepository>(scope);

            // Among active zones that hold the kitchen, 5's centre (0.01 away on each axis) is
            // nearer than 7's (0.05), so zone 5 is chosen even though 13's centre is nearest
            // overall. Its fees are rider 5, kitchen 2, and service 5 + 1 = 6.
            var fees = await repository.GetKitchenServiceFeesAsync(kitchen.Id, default);
            Assert.Equal((5m, 2m, 6m), (fees.RiderCommission, fees.KitchenCommission, fees.ServiceFeeCommission));
            // The customer repository's kitchen lookup reports the same service fee of 6 for this
            // kitchen.
            Assert.Equal(6m, (await Get<ICustomerRepository>(scope).GetKitchensDeliveryTypeWithServiceFeeAsync(kitchen.Id, default)).ServiceFeeCommission);

            // With no stored location, no zone can hold the kitchen, and the rider commission
            // comes back as zero.
            kitchen.LongitudeLatitude = null;
            await context.SaveChangesAsync();
            Assert.Equal(0m, (await repository.GetKitchenServiceFeesAsync(kitchen.Id, default)).RiderCommission);
        }

        [Fact]
        public async Task Notifications_ShowTheirTitleAndDetails_NewestFirstAndPaged_AndCanAllBeMarkedRead()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var rider = AddRider(context);
            for (int i = 0; i < 3; i++)
            {
                // The three notifications are created a minute apart for i from 0 to 2, so title2
                // is the newest.
                context.AppRiderNotifications.Add(new AppRiderNotification { RiderId = rider.Id, Title = $"title{i}", Details = $"details{i}", CreatedAt = DateTime.UtcNow.AddMinutes(i) });
            }
            await context.SaveChangesAsync();
            var repository = Get<IRiderRepository>(scope);

            // Newest first, page 1 of size 2 yields title2 then title1, while total counts all
            // three. Details is returned as Body.
            var (page, total) = await repository.GetNotificationsAsync(n => n.RiderId == rider.Id, q => q.OrderByDescending(n => n.CreatedAt), new PaginationFilter(1, 2));

            Assert.Equal(3, total);
            Assert.Equal(new[] { ("title2", "details2"), ("title1", "details1") }, page.Select(n => (n.Title, n.Body)));

            // Afterwards the database is queried directly, and AllAsync is true only if every
            // notification of the rider has IsRead set.
            await repository.UpdateReadAllNotificationsAsync(rider.Id, default);
            Assert.True(await context.AppRiderNotifications.Where(n => n.RiderId == rider.Id).AllAsync(n => n.IsRead));
        }

        [Fact]
        public async Task Documents_AreFoundByTitle_AndListedPaged()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var rider = AddRider(context);
            var repository = Get<IRiderRepository>(scope);
            // Both documents are added first, and the repository's SaveChangesAsync writes them
            // before any query runs.
            await repository.AddRiderDocumentAsync(new RiderDocuments { RiderId = rider.Id, Title = "licence", Image = "riders/licence.png", CreatedAt = DateTime.UtcNow }, default);
            await repository.AddRiderDocumentAsync(new RiderDocuments { RiderId = rider.Id, Title = "insurance", Image = "riders/insurance.png", CreatedAt = DateTime.UtcNow.AddMinutes(1) }, default);
            await repository.SaveChangesAsync();

            // Lookup is by exact title for this rider: "licence" exists and "passport" does not.
            Assert.True(await repository.IsDocumentAvailableAsync(rider.Id, "licence", default));
            Assert.False(await repository.IsDocumentAvailableAsync(rider.Id, "passport", default));

            // Newest first with page size 1 leaves only the insurance document, created a minute
            // later, while total is 2. ReferenceId carries the document's Id.
            var (documents, total) = await repository.GetRiderDocumentsAsync(d => d.RiderId == rider.Id, q => q.OrderByDescending(d => d.CreatedAt), new PaginationFilter(1, 1));
            Assert.Equal(2, total);
            var newest = await context.RiderDocuments.SingleAsync(d => d.RiderId == rider.Id && d.Title == "insurance");
            Assert.Equal(newest.Id, Assert.Single(documents).ReferenceId);
        }

        [Fact]
        public async Task WorkGraph_OfTheDay_AddsUpOnlineStretches_AndIgnoresALeadingOffline()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var rider = AddRider(context);
            var today = DateTime.UtcNow.Date;
            // Today's log reads: minute 0 offline, 1 online, 21 offline, 30 online, 40 offline.
            // The online stretches 1 to 21 and 30 to 40 give 20 + 10 = 30 minutes. The leading
            // offline entry has no online entry before it and adds nothing.
            foreach (var (minute, online) in new[] { (0, false), (1, true), (21, false), (30, true), (40, false) })
            {
                context.RiderAvailabilityLogs.Add(new RiderAvailabilityLog { RiderId = rider.Id, IsOnline = online, StatusChangedAt = today.AddMinutes(minute) });
            }
            await context.SaveChangesAsync();

            // The result is read through dynamic, so data is bound at run time, and the assignment
            // below throws unless data converts to List<WorkGraphViewModel>.
            dynamic graph = await Get<IRiderRepository>(scope).GetWorkGraphAsync(rider.UserId, TimePeriodFilter.Day);

            List<WorkGraphViewModel> days = graph.data;
            var day = Assert.Single(days);
            // The Day period yields a single entry dated today in MM-dd-yyyy form. TotalMinutes is
            // compared to two decimal places.
            Assert.Equal(today.ToString("MM-dd-yyyy"), day.Date);
            Assert.Equal(30, day.TotalMinutes, 2);
        }
    }
}
