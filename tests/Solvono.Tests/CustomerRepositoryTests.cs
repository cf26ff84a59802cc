/*
 * Each test opens its own service scope, takes the database context and ICustomerRepository from
 * it, seeds rows straight through the context, calls one repository method and checks the result
 * against the seeded numbers. The seeding helpers save at once, so generated ids are ready for the
 * next row. Queries are narrowed to the seeded customer, kitchen or ids, and names come from
 * TestData.Unique, because the database is shared with every other test in the collection.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Public;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Solvono.Shared.Models.Pagination;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    // The rules of CustomerRepository that the customer jobs rest on, through the real database
    [Collection(SolvonoCollection.Name)]
    public class CustomerRepositoryTests(SolvonoFactory factory)
    {
        /// <summary>
        /// Makes an active customer user with a phone and, when a point is given, one default
        /// address holding that point string as is. It saves at once so Id and UserId are set; name
        /// and email each get their own unique value.
        /// </summary>
        private static Customer AddCustomer(ApplicationDbContext context, string point = null)
        {
            var user = new User { Name = TestData.Unique("customer"), Email = TestData.Unique("customer") + "@test.local", RoleId = SolvonoInitialData.SolvonoRoles.Customer_Role_Key, Status = UserStatus.Active, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            var customer = new Customer { User = user, PhoneNumber = "+15550100", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            if (point != null)
            {
                customer.CustomerAddresses = [new CustomerAddress { Address = "home", LongitudeLatitude = point, IsDefault = true, CreatedAt = DateTime.UtcNow }];
            }
            context.Customers.Add(customer);
            context.SaveChanges();
            return customer;
        }

        /// <summary>
        /// Every order totals 10 and gets a unique invoice number. fill runs before the save, so
        /// extra fields and child rows go in with the same insert; a new rider passed here is
        /// inserted along with the order.
        /// </summary>
        private static Order AddOrder(ApplicationDbContext context, Customer customer, Kitchen kitchen, OrderStatus status, Rider rider = null, Action<Order> fill = null)
        {
            var order = new Order { CustomerId = customer.Id, KitchenId = kitchen.Id, Rider = rider, InvoiceNo = TestData.Unique("INV"), Status = status, GrandTotal = 10, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            fill?.Invoke(order);
            context.Orders.Add(order);
            context.SaveChanges();
            return order;
        }

        private static ICustomerRepository Repository(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<ICustomerRepository>();

        [Fact]
        public async Task CustomerMe_ComesWithTheDefaultAddress_AndTheIdsByUser()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var customer = AddCustomer(context, "51.5,-0.12");
            var repository = Repository(scope);

            var me = await repository.GetCustomerMeAsync(customer.UserId);

            Assert.Equal(customer.Id, me.Id);
            Assert.Equal("51.5,-0.12", me.DefaultAddress.LongitudeLatitude);
            Assert.Equal(customer.Id, await repository.GetCustomerIdByUserIdAsync(customer.UserId));
            // An unknown user id gives null.
            Assert.Null(await repository.GetCustomerMeAsync(Guid.NewGuid()));
        }

        [Fact]
        public async Task OrderLists_HoldTheCustomersOrdersOfTheAskedStatus_PagedAndCounted()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var kitchen = TestData.AddKitchen(context);
            var customer = AddCustomer(context, "51.5,-0.12");
            var other = AddCustomer(context);
            var address = context.CustomerAddresses.Single(a => a.CustomerId == customer.Id);
            // Three pending orders for this customer, each with a transaction, one line, one
            // section and one option.
            for (int i = 0; i < 3; i++)
            {
                // Only the first one, created earliest, is unpaid.
                var paid = i > 0;
                AddOrder(context, customer, kitchen, OrderStatus.Pending, fill: pending =>
                {
                    pending.CustomerAddressId = address.Id;
                    pending.PaymentTransaction = new PaymentTransaction { UserId = customer.UserId, Amount = 10, IsPaid = paid, TransactionDate = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                    pending.OrderFoodItems = [new OrderFoodItems { FoodItemName = "dal", SizeVariantName = "Regular", Quantity = 2, UnitPrice = 5, OrderFoodItemSections = [new OrderFoodItemSection { Title = "Spice", OrderFoodItemSectionOptions = [new OrderFoodItemSectionOption { Title = "Hot" }] }] }];
                });
            }
            // The address is set after the insert and stored by the SaveChanges below.
            AddOrder(context, customer, kitchen, OrderStatus.Delivered).CustomerAddressId = address.Id;
            // Pending, but another customer's, so the predicate must drop it.
            AddOrder(context, other, kitchen, OrderStatus.Pending);
            context.SaveChanges();
            var repository = Repository(scope);

            // Newest first in pages of two, page two holds only the third order, which is the
            // earliest: the unpaid one from the first pass, so IsPaid is false. The total still
            // counts all three matches.
            var (page, total) = await repository.GetCustomerOrdersAsync(o => o.CustomerId == customer.Id && o.Status == OrderStatus.Pending,
                q => q.OrderByDescending(o => o.CreatedAt), new PaginationFilter(2, 2));

            Assert.Equal(3, total);
            var order = Assert.Single(page);
            Assert.Equal(kitchen.Name, order.Kitchen.Name);
            Assert.Equal("dal", order.FoodItems.Single().Name);
            // The line's section and option titles come back as one pair.
            Assert.Equal(("Spice", "Hot"), (order.FoodItems.Single().Sections.Single().Section, order.FoodItems.Single().Sections.Single().SectionOption));
            Assert.False(order.RatedByUser);
            Assert.False(order.IsPaid);

            // Only the delivered order matches, giving one row and a total of 1.
            var (done, doneTotal) = await repository.GetCustomerCompletedCancelledOrdersAsync(
                o => o.CustomerId == customer.Id && (o.Status == OrderStatus.Delivered || o.Status == OrderStatus.Cancelled), null, new PaginationFilter(1, 10));
            Assert.Equal(1, doneTotal);
            Assert.Equal(kitchen.Name, done.Single().KitchenName);
            Assert.Equal(0, done.Single().Distance, 3);

            // Of this customer's four orders, the delivered one counts as completed, the three
            // pending ones as pending, and none as cancelled.
            Assert.Equal(1, await repository.GetCompletedOrderByCustomerIdAsync(customer.Id, null, null));
            Assert.Equal(3, await repository.GetPendingOrderByCustomerIdAsync(customer.Id, null, null));
            Assert.Equal(0, await repository.GetCancelledOrderByCustomerIdAsync(customer.Id, null, null));
        }

        [Fact]
        public async Task PendingReviews_CarryTheKitchensAndRidersAverageRatings()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var kitchen = TestData.AddKitchen(context);
            var customer = AddCustomer(context);
            // The rider is saved through the first order's navigation, so its Id is set by the
            // time the reviews below use it.
            var riderUser = new User { Name = "r", Email = TestData.Unique("r") + "@test.local", RoleId = SolvonoInitialData.SolvonoRoles.Rider_Role_Key, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            var rider = new Rider { User = riderUser, FirstName = "Ria", LastName = "Ride", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            var reviewed = AddOrder(context, customer, kitchen, OrderStatus.Delivered, rider);
            var waiting = AddOrder(context, customer, kitchen, OrderStatus.Completed, rider);
            // One kitchen review belongs to the reviewed order and one to no order; both count
            // toward the kitchen's average.
            context.CustomerOrderReviews.AddRange(
                new CustomerOrderReview { CustomerId = customer.Id, KitchenId = kitchen.Id, OrderId = reviewed.Id, Rating = 4, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow },
                new CustomerOrderReview { CustomerId = customer.Id, KitchenId = kitchen.Id, Rating = 5, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow });
            context.CustomerRiderReviews.AddRange(
                new CustomerRiderReview { CustomerId = customer.Id, RiderId = rider.Id, OrderId = reviewed.Id, Rating = Rating.Two, CreatedAt = DateTime.UtcNow },
                new CustomerRiderReview { CustomerId = customer.Id, RiderId = rider.Id, Rating = Rating.Three, CreatedAt = DateTime.UtcNow });
            context.SaveChanges();
            var repository = Repository(scope);

            // Only the order without a kitchen review is left; the kitchen's rating averages the 4
            // and the 5 to 4.5 over 2 reviewers.
            var (orders, total) = await repository.GetPendingReviewsToOrdersAsync(o => o.CustomerId == customer.Id && o.CustomerOrderReview == null, null, new PaginationFilter(1, 10));
            Assert.Equal(1, total);
            Assert.Equal(waiting.Id, orders.Single().OrderId);
            Assert.Equal(4.5, orders.Single().Rating);
            Assert.Equal(2, orders.Single().RatedBy);

            // The same holds for riders: the waiting order, with the two rider reviews averaging
            // 2.5 over 2.
            var (riders, riderTotal) = await repository.GetPendingReviewsToRdersAsync(o => o.CustomerId == customer.Id && o.CustomerRiderReview == null, null, new PaginationFilter(1, 10));
            Assert.Equal(1, riderTotal);
            Assert.Equal(rider.Id, riders.Single().RiderId);
            Assert.Equal(2.5, riders.Single().Rating);
            Assert.Equal(2, riders.Single().RatedBy);

            // A review is found for the reviewed order and not for the waiting one.
            Assert.True(await repository.GetOrderReviewExistsAsync(customer.UserId, reviewed.Id));
            Assert.False(await repository.GetOrderReviewExistsAsync(customer.UserId, waiting.Id));
        }

        [Fact]
        public async Task TopPicks_AreSearchedFoodsOfKitchensInReachOfTheCustomersPoint()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            // A unique term logged as a top pick; foods are matched against it by name.
            var word = TestData.Unique("biryani");
            var near = TestData.AddKitchen(context);
            var far = TestData.AddKitchen(context);
            // Moves the second kitchen far from the customer's point; saved with the rows below.
            far.LongitudeLatitude = "40.7,-74.0";
            TestData.AddFood(context, near, word + " near", 8m);
            TestData.AddFood(context, far, word + " far", 8m);
            // A food from the near kitchen whose name lacks the term.
            TestData.AddFood(context, near, TestData.Unique("unsearched"), 8m);
            context.TopPicksLogs.Add(new TopPicksLogs { Term = word, Count = 3 });
            context.SaveChanges();
            var customer = AddCustomer(context, "51.51,-0.13");

            // Page size 50 so the matching foods fit on one page among shared data.
            var (foods, _) = await Repository(scope).GetTopPicksFoodsBySearchAsync(customer.Id, new PaginationFilter(1, 50));

            // Only the near kitchen's matching food comes back: the far one is out of reach and
            // the third doesn't match the term.
            Assert.Contains(foods, f => f.Name == word + " near");
            Assert.DoesNotContain(foods, f => f.Name == word + " far");
            Assert.DoesNotContain(foods, f => f.Name.StartsWith("unsearched"));
        }

        [Fact]
        public async Task TopKitchens_AreThoseOpenNowAtThePoint_MostOrderedFirst_WithTheirStarCounts()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var now = DateTime.UtcNow;
            // An open timing for the current UTC weekday spanning the whole day.
            var allDay = new Func<Kitchen, KitchenTiming>(k => new KitchenTiming { KitchenId = k.Id, DayOfWeek = now.DayOfWeek, OpeningTime = TimeSpan.Zero, ClosingTime = new TimeSpan(23, 59, 59), Status = true });
            var busy = TestData.AddKitchen(context);
            var quiet = TestData.AddKitchen(context);
            var closed = TestData.AddKitchen(context);
            // The third kitchen has hours only for tomorrow, so it isn't open now.
            context.KitchenTimings.AddRange(allDay(busy), allDay(quiet), new KitchenTiming { KitchenId = closed.Id, DayOfWeek = now.AddDays(1).DayOfWeek, OpeningTime = TimeSpan.Zero, ClosingTime = new TimeSpan(23, 59, 59) });
            var customer = AddCustomer(context);
            // Two orders for busy against one for quiet set the order of the results.
            AddOrder(context, customer, busy, OrderStatus.Delivered);
            AddOrder(context, customer, busy, OrderStatus.Delivered);
            AddOrder(context, customer, quiet, OrderStatus.Delivered);
            // quiet is this customer's favourite.
            context.FavouriteKitchens.Add(new FavouriteKitchen { CustomerId = customer.Id, KitchenId = quiet.Id });
            // busy's two reviews, 5 and 2, average 3.5, with one five-star, one two-star and two
            // raters.
            context.CustomerOrderReviews.AddRange(
                new CustomerOrderReview { CustomerId = customer.Id, KitchenId = busy.Id, Rating = 5, CreatedAt = now, UpdatedAt = now },
                new CustomerOrderReview { CustomerId = customer.Id, KitchenId = busy.Id, Rating = 2, CreatedAt = now, UpdatedAt = now });
            context.SaveChanges();
            // Limits the list to the three seeded kitchens, since other tests add kitchens too.
            var ids = new[] { busy.Id, quiet.Id, closed.Id };

            var (kitchens, total) = await Repository(scope).GetTopKitchensAsync(new PublicCustomerDto { CustomerId = customer.Id, Latitude = 51.5m, Longitude = 0m },
                k => ids.Contains(k.Id), null, new PaginationFilter(1, 10));

            // The closed kitchen drops out, leaving two, with busy first.
            Assert.Equal(2, total);
            Assert.Equal(new[] { busy.Id, quiet.Id }, kitchens.Select(k => k.Id));
            Assert.Equal(3.5, kitchens[0].Rating);
            Assert.Equal((1, 1, 2), (kitchens[0].RatingFive, kitchens[0].RatingTwo, kitchens[0].RatedByUsers));
            Assert.True(kitchens[1].IsFavourite);
            Assert.False(kitchens[0].IsFavourite);
        }

        [Fact]
        public async Task Addresses_OneDefaultAtATime_AndAnAddressWithOpenOrdersIsInUse()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var kitchen = TestData.AddKitchen(context);
            var customer = AddCustomer(context, "51.5,-0.12");
            var address = context.CustomerAddresses.Single(a => a.CustomerId == customer.Id);
            var repository = Repository(scope);

            // The address is found by its point string.
            Assert.True(await repository.GetCustomerAddressExistsAsync(customer.Id, "51.5,-0.12"));
            // Clearing the default takes effect only after the save.
            await repository.RemoveIsDefaultFromPreviousAddressesAsync(customer.Id);
            await repository.SaveChangesAsync();
            // With no address marked default, the lookup gives null.
            Assert.Null(await repository.GetDefaultAddressAsync(customer.Id, true));

            // An address counts as in use only while an order on it is open; with no orders it is
            // free.
            Assert.False(await repository.GetAddressHasOrders(address.Id));
            var order = AddOrder(context, customer, kitchen, OrderStatus.Completed);
            order.CustomerAddressId = address.Id;
            context.SaveChanges();
            // A completed order doesn't hold the address.
            Assert.False(await repository.GetAddressHasOrders(address.Id));
            order.Status = OrderStatus.OnWay;
            context.SaveChanges();
            // An order on its way does.
            Assert.True(await repository.GetAddressHasOrders(address.Id));
        }

        [Fact]
        public async Task OrderAgain_KeepsOnlyTheFoodsAndOptionsThatStillExist()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var kitchen = TestData.AddKitchen(context);
            var kept = TestData.AddFood(context, kitchen, TestData.Unique("kept"), 6m);
            var gone = TestData.AddFood(context, kitchen, TestData.Unique("gone"), 4m);
            // Gives the kept food one section with one option.
            var section = new FoodItemSection { FoodItemId = kept.Id, Title = "Spice", SectionType = "single", FoodItemSectionOptions = [new FoodItemSectionOption { Title = "Hot", Amount = 1 }] };
            context.FoodItemSections.Add(section);
            context.SaveChanges();
            var customer = AddCustomer(context);
            var order = AddOrder(context, customer, kitchen, OrderStatus.Delivered);
            // Two order lines: two of the kept food with a note, section and option, and one of
            // the other food.
            context.OrderFoodItems.AddRange(
                new OrderFoodItems
                {
                    OrderId = order.Id, FoodItemId = kept.Id, SizeVariantId = kept.SizeVariants.Single().Id, Quantity = 2, Notes = "no onion",
                    OrderFoodItemSections = [new OrderFoodItemSection { FoodItemSectionId = section.Id, Title = "Spice", OrderFoodItemSectionOptions = [new OrderFoodItemSectionOption { FoodItemSectionOptionId = section.FoodItemSectionOptions.Single().Id, Title = "Hot" }] }]
                },
                new OrderFoodItems { OrderId = order.Id, FoodItemId = gone.Id, SizeVariantId = gone.SizeVariants.Single().Id, Quantity = 1 });
            context.SaveChanges();
            // Removes the other food's only size variant after the order line already points at
            // it.
            context.SizeVariants.Remove(gone.SizeVariants.Single());
            context.SaveChanges();
            var repository = Repository(scope);

            // The first call's result feeds the second, which builds the reorder from it.
            var previous = await repository.GetSizeVariantsExistsAsync(order.Id);
            var again = await repository.GetReOrderFoodsDetailsAsync(previous);

            Assert.Equal(kitchen.Id, again.KitchenId);
            var item = Assert.Single(again.OrderFoodItems);
            // Only the kept line comes back: quantity 2, the note as special instructions, and
            // amount 6, the food's price, not 12 and without the option's 1.
            Assert.Equal((kept.Id, 2, "no onion", 6m), (item.FoodItemId, item.Quantity, item.SpecialInstructions, item.Amount));
            Assert.Equal("Hot", item.Sections.Single().Options.Single().Title);
        }

        [Fact]
        public async Task DeletingAnUnpaidOrder_RemovesItsLinesNotificationsAndReviews()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var kitchen = TestData.AddKitchen(context);
            var customer = AddCustomer(context);
            var order = AddOrder(context, customer, kitchen, OrderStatus.Pending);
            // A line with no food, one section and one option, plus a notification and a review
            // tied to the order; the delete must clear all of them.
            context.OrderFoodItems.Add(new OrderFoodItems { OrderId = order.Id, Quantity = 1, OrderFoodItemSections = [new OrderFoodItemSection { Title = "s", OrderFoodItemSectionOptions = [new OrderFoodItemSectionOption { Title = "o" }] }] });
            context.AppCustomerNotifications.Add(new AppCustomerNotification { CustomerId = customer.Id, OrderId = order.Id, Title = "t", CreatedAt = DateTime.UtcNow });
            context.CustomerOrderReviews.Add(new CustomerOrderReview { CustomerId = customer.Id, OrderId = order.Id, Rating = 1, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow });
            context.SaveChanges();

            await Repository(scope).DeleteUnpaidOrderAsync(order.Id);

            // Sections are found through their line's order id.
            Assert.False(await context.OrderFoodItems.AnyAsync(i => i.OrderId == order.Id));
            Assert.False(await context.OrderFoodItemSections.AnyAsync(s => s.OrderFoodItems.OrderId == order.Id));
            Assert.False(await context.AppCustomerNotifications.AnyAsync(n => n.OrderId == order.Id));
            Assert.False(await context.CustomerOrderReviews.AnyAsync(r => r.OrderId == order.Id));
        }

        [Fact]
        public async Task Promotions_ShowTheKitchensCurrentOnesForNewOrReturningUsers_LeavingOutClaimedOnes()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var kitchen = TestData.AddKitchen(context);
            var customer = AddCustomer(context);
            // Local date; every promotion below ends five days after it.
            var today = DateTime.Today;
            // Builds an active promotion of this kitchen, started a day ago by default, with the
            // same code and title.
            Promotion Promo(string code, PromoForUsers forUsers, int startDays = -1, OfferStatus status = OfferStatus.Active) =>
                new() { KitchenId = kitchen.Id, UserId = kitchen.UserId, PromoCode = code, Title = code, ForUsers = forUsers, Status = status, StartDate = today.AddDays(startDays), EndDate = today.AddDays(5), CreatedAt = DateTime.UtcNow };
            // A new-user promotion that this customer has already claimed.
            var claimed = Promo("CLAIMED", PromoForUsers.New);
            // LATER starts in two days and GONE is deleted, so neither shows for either customer.
            context.Promotions.AddRange(Promo("NEW", PromoForUsers.New), Promo("BOTH", PromoForUsers.Both), Promo("LATER", PromoForUsers.Both, startDays: 2),
                Promo("GONE", PromoForUsers.Both, status: OfferStatus.Deleted), Promo("RETURNING", PromoForUsers.Existing), claimed);
            context.ClaimedPromotions.Add(new ClaimedPromotions { CustomerId = customer.Id, Promotion = claimed });
            context.SaveChanges();
            var repository = Repository(scope);

            var (promotions, _) = await repository.GetPromotionsAsync(customer.UserId, kitchen.Id, new PaginationFilter(1, 10));
            // A second customer with no claims.
            var newUserId = AddCustomer(context).UserId;
            var (newUsersPromotions, _) = await repository.GetPromotionsAsync(newUserId, kitchen.Id, new PaginationFilter(1, 10));

            // The two customers differ only in the claim. The claimant sees the shared and
            // returning-user promotions but none for new users, the claimed one included; the
            // other sees the shared and new-user ones.
            Assert.Equal(new[] { "BOTH", "RETURNING" }, promotions.Select(p => p.PromoCode).Order());
            Assert.Equal(new[] { "BOTH", "CLAIMED", "NEW" }, newUsersPromotions.Select(p => p.PromoCode).Order());
            // With a page size of 1 the second item still reports all 3 matches.
            Assert.Equal(3, (await repository.GetPromotionsAsync(newUserId, kitchen.Id, new PaginationFilter(1, 1))).Item2);
            Assert.True(await repository.GetPromoAppliedAsync(customer.UserId, claimed.Id));
            // Looked up by code, the claimed promotion shows its one claim.
            Assert.Equal(1, (await repository.GetPromoAsync("CLAIMED")).ClaimsCount);
        }

        [Fact]
        public async Task OrderGraph_CountsTheCustomersOrdersOfEachMonthOfTheYear()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var kitchen = TestData.AddKitchen(context);
            var customer = AddCustomer(context);
            // Both orders fall in the current month, and both are counted whatever their status.
            AddOrder(context, customer, kitchen, OrderStatus.Delivered);
            AddOrder(context, customer, kitchen, OrderStatus.Cancelled);

            // The result is read dynamically; its data member maps month abbreviations to counts.
            dynamic graph = await Repository(scope).GetDateOrderGraphAsync(customer.Id, TimePeriodFilter.Year);

            Dictionary<string, int> months = graph.data;
            Assert.Equal(12, months.Count);
            // The key is built with the MMM format of the current culture.
            Assert.Equal(2, months[DateTime.UtcNow.ToString("MMM")]);
        }

        [Fact]
        public async Task KitchenDetails_ShowTheDistanceToThePoint_CategoriesWithFoods_AndPromotionsForThisUser()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var kitchen = TestData.AddKitchen(context);
            TestData.AddFood(context, kitchen, TestData.Unique("food"), 5m);
            // A category with no foods.
            context.Categories.Add(new Category { KitchenId = kitchen.Id, Name = "empty", CreatedAt = DateTime.UtcNow });
            var customer = AddCustomer(context);
            // Active promotions running two days from startDays; CodeName carries the code.
            Promotion Promo(string code, PromoForUsers forUsers, int startDays) =>
                new() { KitchenId = kitchen.Id, UserId = kitchen.UserId, PromoCode = code, CodeName = code, ForUsers = forUsers, Status = OfferStatus.Active, StartDate = DateTime.UtcNow.AddDays(startDays), EndDate = DateTime.UtcNow.AddDays(startDays + 2), CreatedAt = DateTime.UtcNow };
            // JOINED-BEFORE ended eight days ago and COMING starts in three, so only JOINED-NOW
            // and RUNNING are current.
            context.Promotions.AddRange(Promo("JOINED-NOW", PromoForUsers.New, -1), Promo("JOINED-BEFORE", PromoForUsers.New, -10), Promo("RUNNING", PromoForUsers.Existing, -1), Promo("COMING", PromoForUsers.Existing, 3));
            context.CustomerOrderReviews.Add(new CustomerOrderReview { CustomerId = customer.Id, KitchenId = kitchen.Id, Rating = 3, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow });
            context.SaveChanges();

            var details = await Repository(scope).GetKitchenDetailsAsync(customer.UserId, new PublicCustomerKitchenVisitDto { KitchenId = kitchen.Id, LatitudeLongitude = "51.6,-0.12" });

            Assert.Equal(kitchen.Name, details.Name);
            // The distance from the kitchen to the given point must fall between 11 and 11.2.
            Assert.InRange(details.Distance, 11m, 11.2m);
            Assert.Equal(34m, details.ETA);
            // The single review of 3 is the kitchen's rating.
            Assert.Equal(3, details.Rating);
            // One category comes back, and it isn't the empty one.
            Assert.NotEqual("empty", Assert.Single(details.Categories).Name);
            Assert.Equal(new[] { "JOINED-NOW", "RUNNING" }, details.Promotions.Select(p => p.CodeName).Order());
        }
    }
}
