/*
 * Exercises kitchen, food and category routes through HTTP clients carrying a JWT for a freshly
 * seeded kitchen owner. It also checks a geofence helper and a Hangfire recurring job.
 * KitchenClientAsync prepares the owner and a bearer token, and CallAsync sends a request and
 * reduces the answer to the envelope's status and message, logging each call to a temp file. The
 * broad route tests send many requests, mostly with random ids, and collect only those whose
 * result is 500. The focused tests check order status changes, refusal across kitchens, geofence
 * selection, and that the rider search job pings a nearby rider's device.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Common.Abstract;
using Solvono.DataObject.DTOs.Geofence;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Shared.Constants;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    // Kitchen, food menu and category jobs over HTTP as a kitchen app calls them
    [Collection(SolvonoCollection.Name)]
    public class KitchenServiceTests(SolvonoFactory factory)
    {
        /// <summary>
        /// Each call seeds a separate kitchen, so two calls give two independent kitchens and
        /// clients.
        /// </summary>
        private async Task<(HttpClient client, Kitchen kitchen)> KitchenClientAsync()
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var kitchen = TestData.AddKitchen(context);
            // Loads the owner with its Role, marks the email OTP verified and adds an active
            // wallet before a token is made. The status test later counts transactions on this
            // wallet.
            var user = await context.Users.Include(u => u.Role).FirstAsync(u => u.Id == kitchen.UserId);
            user.Is_EmailOtpVerified = true;
            context.Wallets.Add(new Wallet { UserId = user.Id, IsActive = true, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow });
            context.SaveChanges();
            // The token comes from the app's own IJwtToken service, so it is built the same way
            // the API's authentication reads it.
            var token = await scope.ServiceProvider.GetRequiredService<IJwtToken>().GenerateToken(user);
            // CreateClient targets the in-memory server, and the bearer header is set once for
            // every request from this client.
            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return (client, kitchen);
        }

        /// <summary>
        /// Returns the status and message from the JSON envelope, not the HTTP code.
        /// </summary>
        private static async Task<(int status, string message)> CallAsync(HttpClient client, HttpMethod method, string url, HttpContent content = null)
        {
            var response = await client.SendAsync(new HttpRequestMessage(method, url) { Content = content });
            var body = await response.Content.ReadAsStringAsync();
            // Any HTTP code other than 200 is logged with its body and reported as status 500, so
            // the route tests treat transport failures and envelope errors alike.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "solvono-kitchen-routes.txt"), $"{method} {url} -> HTTP {(int)response.StatusCode} {body}\n");
                return (500, body);
            }
            // A 200 body must have status and message properties, or GetProperty throws and the
            // test fails.
            var json = JsonDocument.Parse(body).RootElement;
            var result = (json.GetProperty("status").GetInt32(), json.GetProperty("message").GetString());
            // Appends each call to solvono-kitchen-routes.txt in the temp folder, recording the
            // method, url and answer.
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "solvono-kitchen-routes.txt"), $"{method} {url} -> {result.Item1} {result.Item2}\n");
            return result;
        }

        /// <summary>
        /// Builds multipart form data from name and value pairs, each sent as a string part.
        /// </summary>
        private static MultipartFormDataContent Form(params (string name, string value)[] fields)
        {
            var form = new MultipartFormDataContent();
            foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
            return form;
        }

        /// <summary>
        /// Creates an order for a fresh customer with no address and a paid payment transaction
        /// owned by the same user. It is saved at once, so its Id can go into URLs.
        /// </summary>
        private static Order AddOrder(ApplicationDbContext context, Kitchen kitchen, OrderStatus status)
        {
            var user = new User { Name = TestData.Unique("customer"), Email = TestData.Unique("customer") + "@test.local", RoleId = SolvonoInitialData.SolvonoRoles.Customer_Role_Key, Status = UserStatus.Active, TimeZone = "UTC", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            var customer = new Customer { User = user, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            var order = new Order { KitchenId = kitchen.Id, Customer = customer, Status = status, InvoiceNo = TestData.Unique("inv"), CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            order.PaymentTransaction = new PaymentTransaction { User = user, IsPaid = true, TransactionDate = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            context.Orders.Add(order);
            context.SaveChanges();
            return order;
        }

        [Fact]
        public async Task KitchenRoutes_AnswerWithTheKitchensOwnData()
        {
            var (client, kitchen) = await KitchenClientAsync();
            Guid orderId;
            using (var scope = factory.Services.CreateScope())
                orderId = AddOrder(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>(), kitchen, OrderStatus.Pending).Id;
            // Today's date as yyyy-MM-dd, for the StartDate and EndDate ranges.
            var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
            // Read routes for this kitchen. The random ids in kitchen-chat-history and
            // promotion-by-id match nothing, so only a 500 result counts as a failure.
            var get = new[]
            {
                "kitchen/me", "kitchen/zone-data", "kitchen/wallet-history?PageNumber=1&PageSize=10", "kitchen/dashboard-new-and-active-orders-counts",
                "kitchen/dashboard-all-new-or-active-orders?orderStatus=Pending&PageNumber=1&PageSize=10", $"kitchen/dashboard?StartDate={today}&EndDate={today}",
                $"kitchen/dashboard-orders?OrderStatus=Pending&StartDate={today}&EndDate={today}&PageNumber=1&PageSize=10", "kitchen/dashboard-ratings",
                "kitchen/kitchen-reviews?PageNumber=1&PageSize=10", "kitchen/orders?status=Pending&PageNumber=1&PageSize=10", "kitchen/foods?PageNumber=1&PageSize=10",
                "kitchen/deal-foods?Name=a&PageNumber=1&PageSize=10", "kitchen/popular-food-items?dateRangeFilter=0&PageNumber=1&PageSize=10",
                "kitchen/nearby-riders?LongitudeLatitude=51.5,-0.12", "kitchen/all-deals?dealStatusType=0&PageNumber=1&PageSize=10",
                "kitchen/kitchen-chat-users?ChatMode=User&PageNumber=1&PageSize=10", $"kitchen/kitchen-chat-history?ChatMode=Customer&KitcheChatId={Guid.NewGuid()}&PageNumber=1&PageSize=10",
                $"kitchen/promotion-by-id?id={Guid.NewGuid()}", "kitchen/promotions?PageNumber=1&PageSize=10", $"kitchen/notificatons?StartDate={today}&EndDate={today}&PageNumber=1&PageSize=10"
            };
            // Collects every url that came back as 500, so one failing route doesn't hide the
            // others and Assert.Empty lists them all.
            var failed = new List<string>();
            foreach (var url in get)
                if ((await CallAsync(client, HttpMethod.Get, url)).status == 500) failed.Add(url);

            // Write calls run in list order against the same kitchen and order, with random ids
            // aimed at missing rows. update-order-status moves the pending order to Accepted
            // before cancel-order-riders-search runs on it.
            var calls = new (HttpMethod method, string url, HttpContent content)[]
            {
                (HttpMethod.Post, "kitchen/ping-riders-for-delivery", JsonContent.Create(new { OrderId = orderId, RiderIds = new[] { Guid.NewGuid() } })),
                (HttpMethod.Post, "kitchen/add-deal", Form(("Name", "Deal"), ("From", DateTime.UtcNow.AddDays(1).ToString("o")), ("To", DateTime.UtcNow.AddDays(3).ToString("o")), ("DiscountType", "0"), ("ItemAvailability", "0"), ("FoodSizeVariantIds", Guid.NewGuid().ToString()))),
                (HttpMethod.Post, "kitchen/add-chat-user", JsonContent.Create(new { ChatMode = UserChatMode.Customer, UserId = Guid.NewGuid() })),
                (HttpMethod.Post, "kitchen/add-chat-history", JsonContent.Create(new { ChatMode = UserChatMode.Customer, KitcheChatId = Guid.NewGuid(), Chatting = new[] { new { Mode = UserChatMode.User, Message = "hello" } } })),
                (HttpMethod.Post, "kitchen/add-promotion", JsonContent.Create(new { Name = TestData.Unique("promo"), Code = TestData.Unique("CODE"), Discount = 10, From = DateTime.UtcNow.AddDays(1), To = DateTime.UtcNow.AddDays(5) })),
                (HttpMethod.Post, "kitchen/create-order-time-request", JsonContent.Create(new { OrderId = orderId, RquestTime = 10, Reason = "busy" })),
                (HttpMethod.Put, "kitchen/update-order-status", Form(("Id", orderId.ToString()), ("status", ((int)OrderStatus.Accepted).ToString()))),
                (HttpMethod.Put, "kitchen/availability-status?Status=false", null),
                (HttpMethod.Put, "kitchen/dine-in?Status=true", null),
                (HttpMethod.Put, "kitchen", Form(("Name", "New name"), ("Address", "1 Road"), ("LongitudeLatitude", "51.5,-0.12"))),
                (HttpMethod.Put, "kitchen/update-kitchen-timings", JsonContent.Create(new[] { new { Day = "Monday", OpeningTime = "09:00:00", ClosingTime = "17:00:00" } })),
                (HttpMethod.Put, "kitchen/update-kitchen-profile", Form(("Name", "Profile name"), ("Biography", "Home food"))),
                (HttpMethod.Put, "kitchen/update-kitchen-addresses", JsonContent.Create(new { Address = "2 Road", LongitudeLatitude = "51.5,-0.12" })),
                (HttpMethod.Put, "kitchen/update-kitchen-documents", Form(("SocialSecurityNumber", "123"))),
                (HttpMethod.Put, "kitchen/update-language?language=en", null),
                (HttpMethod.Put, "kitchen/update-delivery-type?deliveryType=0", null),
                (HttpMethod.Put, "kitchen/item-delivery?FreeDelivery=true", null),
                (HttpMethod.Put, "kitchen/order-delivery-type", JsonContent.Create(new { OrderId = orderId, OrderDeliverBy = OrderDeliverBy.Kitchen })),
                (HttpMethod.Put, "kitchen/update-location", JsonContent.Create(new { Address = "3 Road", LongitudeLatitude = "51.5,-0.12" })),
                (HttpMethod.Put, "kitchen/update-address?address=4%20Road", null),
                (HttpMethod.Put, "kitchen/update-promotion", JsonContent.Create(new { Id = Guid.NewGuid(), Name = "p" })),
                (HttpMethod.Put, "kitchen/update-promotion-status", JsonContent.Create(new { Id = Guid.NewGuid(), status = OfferStatus.Active })),
                (HttpMethod.Put, "kitchen/update-deal", Form(("Id", Guid.NewGuid().ToString()), ("Name", "Deal"))),
                (HttpMethod.Delete, $"kitchen/cancel-order-riders-search?OrderId={orderId}", null),
                (HttpMethod.Delete, $"kitchen/delete-deal?Id={Guid.NewGuid()}", null),
                (HttpMethod.Delete, "kitchen/delete-chat-user", JsonContent.Create(new { ChatIds = new[] { Guid.NewGuid() }, UserType = UserChatMode.Customer })),
                (HttpMethod.Delete, "kitchen/delete-chat-messages", JsonContent.Create(new { MessagesIds = new[] { Guid.NewGuid() }, UserType = UserChatMode.Rider })),
                (HttpMethod.Delete, $"kitchen/delete-promotion?id={Guid.NewGuid()}", null),
            };
            foreach (var (method, url, content) in calls)
                if ((await CallAsync(client, method, url, content)).status == 500) failed.Add(url);

            // deal and promotion made with the kitchen's own food and promotion
            Guid variantId, promotionId;
            // Single requires the add-promotion call above to have left exactly one promotion for
            // this kitchen.
            using (var scope = factory.Services.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
                // Adds a size variant that this kitchen owns, so add-deal is sent this time with a
                // real variant and not a random one.
                variantId = TestData.AddFood(context, kitchen, TestData.Unique("rice"), 4).SizeVariants.First().Id;
                promotionId = context.Promotions.Single(p => p.KitchenId == kitchen.Id).Id;
            }
            // Repeats calls with ids the kitchen owns. delete-promotion runs last, because the
            // lookup and the status update need the promotion to still exist.
            var owned = new (HttpMethod method, string url, HttpContent content)[]
            {
                (HttpMethod.Post, "kitchen/add-deal", Form(("Name", "Deal"), ("From", DateTime.UtcNow.AddDays(1).ToString("o")), ("To", DateTime.UtcNow.AddDays(3).ToString("o")), ("DiscountType", "0"), ("ItemAvailability", "0"), ("FoodSizeVariantIds", variantId.ToString()))),
                (HttpMethod.Get, $"kitchen/promotion-by-id?id={promotionId}", null),
                (HttpMethod.Put, "kitchen/update-promotion-status", JsonContent.Create(new { Id = promotionId, status = OfferStatus.Active })),
                (HttpMethod.Delete, $"kitchen/delete-promotion?id={promotionId}", null),
            };
            foreach (var (method, url, content) in owned)
                if ((await CallAsync(client, method, url, content)).status == 500) failed.Add(url);
            // Reports the failing urls from all three lists together.
            Assert.Empty(failed);
            // a promotion never used in an order is removed, not kept as Deleted
            using (var check = factory.Services.CreateScope())
                Assert.False(check.ServiceProvider.GetRequiredService<ApplicationDbContext>().Promotions.Any(p => p.Id == promotionId));
        }

        [Fact]
        public async Task FoodAndCategoryRoutes_AnswerForTheKitchensMenu()
        {
            var (client, kitchen) = await KitchenClientAsync();
            FoodItem food;
            using (var scope = factory.Services.CreateScope())
                food = TestData.AddFood(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>(), kitchen, TestData.Unique("soup"), 5);
            var failed = new List<string>();
            // Menu calls use the seeded food's id and category id where a real row is needed and
            // random ids elsewhere. Only a 500 answer counts as a failure.
            var calls = new (HttpMethod method, string url, HttpContent content)[]
            {
                (HttpMethod.Get, "category?PageNumber=1&PageSize=10", null),
                (HttpMethod.Post, "category", Form(("Name", TestData.Unique("starters")))),
                (HttpMethod.Put, "category", Form(("Id", food.CategoryId.ToString()), ("Name", TestData.Unique("mains")))),
                (HttpMethod.Delete, $"category?Id={Guid.NewGuid()}", null),
                (HttpMethod.Get, $"food/details?FoodItemId={food.Id}", null),
                (HttpMethod.Get, $"food/food-images?FoodItemId={food.Id}", null),
                (HttpMethod.Post, "food", Form(("Name", TestData.Unique("stew")), ("CategoryId", food.CategoryId.ToString()), ("Description", "Stew"))),
                (HttpMethod.Post, "food/size-variants", JsonContent.Create(new { FoodItemId = food.Id, foodSizeVariantDtos = new[] { new { Name = "Large", Amount = 8 } } })),
                (HttpMethod.Post, "food/food-sections", JsonContent.Create(new { FoodItemId = food.Id, foodItemSectionDtos = new[] { new { Title = "Sauce" } } })),
                (HttpMethod.Post, "food/food-sections-options", JsonContent.Create(new { FoodSectionId = Guid.NewGuid(), foodItemSectionOptionDtos = new[] { new { Title = "Hot" } } })),
                (HttpMethod.Put, "food/food-section", JsonContent.Create(new { Id = Guid.NewGuid(), Title = "Sauce" })),
                (HttpMethod.Put, "food/size-variant", JsonContent.Create(new { Id = Guid.NewGuid(), Name = "Small" })),
                (HttpMethod.Put, "food", Form(("Id", food.Id.ToString()), ("Name", TestData.Unique("soup")))),
                (HttpMethod.Put, $"food/item-active-inactive?Id={food.Id}&status=0", null),
                (HttpMethod.Put, $"food/item-out-of-stock?Id={food.Id}&status=true", null),
                (HttpMethod.Delete, $"food/size-variant?Id={Guid.NewGuid()}", null),
                (HttpMethod.Delete, $"food/food-section?Id={Guid.NewGuid()}", null),
                (HttpMethod.Delete, $"food/food-section-option?Id={Guid.NewGuid()}", null),
                (HttpMethod.Delete, $"food/food-image?Id={Guid.NewGuid()}", null),
                (HttpMethod.Delete, $"food?Id={Guid.NewGuid()}", null),
            };
            foreach (var (method, url, content) in calls)
                if ((await CallAsync(client, method, url, content)).status == 500) failed.Add(url);
            Assert.Empty(failed);

            // another kitchen can't change this kitchen's food
            var (other, _) = await KitchenClientAsync();
            // A second kitchen that updates this food, or adds variants to it, gets the same "Food
            // not found!" answer as for a food that doesn't exist.
            Assert.Equal((400, "Food not found!"), await CallAsync(other, HttpMethod.Put, "food", Form(("Id", food.Id.ToString()), ("Name", "taken"))));
            Assert.Equal((400, "Food not found!"), await CallAsync(other, HttpMethod.Post, "food/size-variants", JsonContent.Create(new { FoodItemId = food.Id, foodSizeVariantDtos = new[] { new { Name = "Huge", Amount = 9 } } })));
        }

        [Fact]
        public async Task UpdateOrderStatus_UnknownOrder_IsRefused()
        {
            var (client, _) = await KitchenClientAsync();

            // A random id matches no order.
            var (status, message) = await CallAsync(client, HttpMethod.Put, "kitchen/update-order-status", Form(("Id", Guid.NewGuid().ToString()), ("status", ((int)OrderStatus.Accepted).ToString())));

            Assert.Equal(400, status);
            Assert.Equal("Order not found!", message);
        }

        [Fact]
        public async Task UpdateOrderStatus_KitchenAcceptsItsPendingOrder()
        {
            var (client, kitchen) = await KitchenClientAsync();
            Guid orderId;
            using (var scope = factory.Services.CreateScope())
                orderId = AddOrder(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>(), kitchen, OrderStatus.Pending).Id;

            // The status goes as its integer value in the form field named status.
            var (status, _) = await CallAsync(client, HttpMethod.Put, "kitchen/update-order-status", Form(("Id", orderId.ToString()), ("status", ((int)OrderStatus.Accepted).ToString())));

            Assert.Equal(200, status);
            using var check = factory.Services.CreateScope();
            // Reads from a fresh scope, so the check sees the row as the request saved it.
            Assert.Equal(OrderStatus.Accepted, check.ServiceProvider.GetRequiredService<ApplicationDbContext>().Orders.Single(o => o.Id == orderId).Status);

            // the kitchen delivers it itself once; a second Delivered is refused and credits no wallet again
            Assert.Equal(200, (await CallAsync(client, HttpMethod.Put, "kitchen/update-order-status", Form(("Id", orderId.ToString()), ("status", ((int)OrderStatus.Delivered).ToString())))).status);
            // Counts the kitchen owner's wallet transactions, opening a new scope on each call so
            // no cached context hides rows the request wrote.
            int KitchenTransactions() { using var s = factory.Services.CreateScope(); return s.ServiceProvider.GetRequiredService<ApplicationDbContext>().WalletTransactions.Count(t => t.Wallet.UserId == kitchen.UserId); }
            // Taken after the first Delivered, so anything that call wrote is already counted.
            var transactions = KitchenTransactions();
            Assert.Equal(400, (await CallAsync(client, HttpMethod.Put, "kitchen/update-order-status", Form(("Id", orderId.ToString()), ("status", ((int)OrderStatus.Delivered).ToString())))).status);
            // The count is unchanged, so the refused second Delivered wrote no transaction.
            Assert.Equal(transactions, KitchenTransactions());
        }

        [Fact]
        public void Geofences_ContainingTheKitchen_AreThoseWhosePolygonHoldsItsPoint_AndNoFarOneIsTheNearest()
        {
            using var scope = factory.Services.CreateScope();
            var common = scope.ServiceProvider.GetRequiredService<ICommonService>();
            // Builds a square with corners at (lat, lng) and one degree north and east, listed in
            // order around its edge.
            GeofenceViewModel Square(string name, double lat, double lng) => new()
            {
                Id = Guid.NewGuid(), Name = name,
                Coordinates = [new() { Latitude = lat, Longitude = lng }, new() { Latitude = lat, Longitude = lng + 1 }, new() { Latitude = lat + 1, Longitude = lng + 1 }, new() { Latitude = lat + 1, Longitude = lng }]
            };
            // Covers latitudes 51 to 52 and longitudes −0.5 to 0.5. The expected result needs the
            // kitchen's pair 51.5, −0.12 to land inside it, which means the pair is read latitude
            // first.
            var inside = Square("inside", 51, -0.5);
            // Covers latitudes 40 to 41 and longitudes 10 to 11, far from the kitchen.
            var outside = Square("outside", 40, 10);

            var kitchen = new GeofenceKitchenViewModel { LongitudeLatitude = "51.5,-0.12" };
            // The list holds both zones with outside first, and only inside should come back.
            var zones = common.GetGeofenceListForKitchen(kitchen, [outside, inside]);

            Assert.Equal(["inside"], zones.Select(z => z.Name));
            // With only the far zone given, the nearest lookup answers null rather than that zone.
            Assert.Null(common.GetNearestGeofenceForKitchen(kitchen, [outside]));
        }

        [Fact]
        public async Task SearchRiderAgainJob_IsScheduledEveryMinute_AndPingsANearbyRiderForAWaitingOrder()
        {
            // A unique device token, so messages for this test's rider can be told apart in the
            // shared list of sent messages.
            var deviceToken = TestData.Unique("rider-device");
            using (var scope = factory.Services.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
                var kitchen = TestData.AddKitchen(context);
                var order = AddOrder(context, kitchen, OrderStatus.Accepted);
                // Places an online, available rider with push enabled exactly at the kitchen's
                // coordinates.
                var riderUser = new User { Name = TestData.Unique("rider"), Email = TestData.Unique("rider") + "@test.local", RoleId = SolvonoInitialData.SolvonoRoles.Rider_Role_Key, Status = UserStatus.Active, Send_Push = true, TimeZone = "UTC", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                context.Riders.Add(new Rider { User = riderUser, Is_Online = true, IsAvailable = true, LongitudeLatitude = kitchen.LongitudeLatitude, DeviceToken = deviceToken, CreatedAt = DateTime.UtcNow });
                // A search record for the accepted order with a 5 km radius and up to 5 riders,
                // which the job is expected to act on.
                context.OrderRiderSearches.Add(new OrderRiderSearch { OrderId = order.Id, DemandLevel = "Normal", MaxRiders = 5, RadiusInKm = 5 });
                context.SaveChanges();
            }
            // Reads the recurring job registration from Hangfire's current storage.
            using var connection = JobStorage.Current.GetConnection();
            Assert.Equal("*/1 * * * *", Hangfire.Storage.StorageConnectionExtensions.GetRecurringJobs(connection).Single(j => j.Id == "SearchRiderAgainJob").Cron);

            // Queues the job to run now instead of waiting for its schedule.
            RecurringJob.TriggerJob("SearchRiderAgainJob");
            // Polls the recorded Firebase messages once a second for up to 60 tries, stopping as
            // soon as one for this device appears.
            for (var i = 0; i < 60 && !FirebaseAdmin.Messaging.FirebaseMessaging.SentMessages.Any(m => m.Message.Token == deviceToken); i++)
                await Task.Delay(1000);

            // The message to this device must carry the new-order notification title.
            Assert.Contains(FirebaseAdmin.Messaging.FirebaseMessaging.SentMessages, m => m.Message.Token == deviceToken && m.Message.Notification.Title == NotificationConstants.OrderFirebaseNotification.NewOrder.Title);
        }
    }
}
