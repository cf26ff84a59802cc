/*
 * Drives the running program over HTTP to check sign-in, new-account approval and rejection,
 * customer listing, geofence point order, creation dates and logout. Each test makes its own rows
 * under names from TestData.Unique. Where no route exists, such as verifying an email or placing a
 * kitchen, the test writes the database directly through factory.Db. Admin calls use a client
 * signed in as the seeded super admin, and kitchens get clients from ClientFor. Most outcomes are
 * read from the body's "status" field rather than the HTTP code.
 */
using System.Net;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Shared.Constants;
using static Solvono.Shared.Enums.GlobalEnums;
using static Solvono.Tests.SolvonoFactory;

namespace Solvono.Tests
{
    // Sign-in, a new account's states, the dates rows get, geofence points and logout, over HTTP as the apps call them
    [Collection(SolvonoCollection.Name)]
    public class SignInAndAccountStateTests(SolvonoFactory factory)
    {
        /// <summary>
        /// Used for both the password and its confirmation at registration and again by Login, so
        /// every account made here signs in with it.
        /// </summary>
        private const string Password = "Passw0rd!";

        /// <summary>
        /// Send returns the body whatever the HTTP status, so tests judge the outcome by this
        /// field; a body without "status" throws and fails the test.
        /// </summary>
        private static int Status(JsonElement answer) => answer.GetProperty("status").GetInt32();

        /// <summary>
        /// Each call uses a new client with no bearer token; the default device token serves unless
        /// a test checks what gets stored.
        /// </summary>
        private Task<JsonElement> Login(string email, string deviceToken = "device-token-1234567")
            => Send(factory.CreateClient(), HttpMethod.Post, "/auth/login", new { email, password = Password, deviceToken });

        // A kitchen or rider registered through its route, its email then verified (as the mailed link does)
        private async Task<string> RegisterAsync(string kind)
        {
            // The register routes take a multipart form because they carry an image file.
            var email = TestData.Unique(kind) + "@test.local";
            // The image part holds the UTF-8 bytes of the word "image" under a PNG content type.
            var form = new MultipartFormDataContent { { new ByteArrayContent("image"u8.ToArray()) { Headers = { ContentType = new("image/png") } }, "Image", "me.png" } };
            // The same fields go to both kinds; VehicalType 1 is what the approved-rider test
            // later reads back, and Kitchen_Timings is a JSON string for one open day, 09:00 to
            // 21:00.
            foreach (var (name, value) in new[] { ("Email", email), ("Password", Password), ("ConfirmPassword", Password), ("TimeZone", "UTC"), ("FirstName", "Ada"), ("LastName", "Stone"), ("Name", "Ada Stone"), ("OwnerName", "Ada Stone"),
                ("Biography", "Home meals"), ("VehicalType", "1"), ("Kitchen_Timings", "{\"Timings\":[{\"DayOfWeek\":1,\"OpeningTime\":\"09:00:00\",\"ClosingTime\":\"21:00:00\",\"Status\":true}]}") })
                form.Add(new StringContent(value), name);
            // Fails here if registration is refused, before the verification update, which would
            // otherwise match no row without error.
            Assert.Equal(200, Status(await Send(factory.CreateClient(), HttpMethod.Post, $"/auth/register-{kind}", form)));
            // ExecuteUpdate writes straight to the database without the change tracker, so the
            // next request sees the flag.
            factory.Db(c => c.Users.Where(u => u.Email == email).ExecuteUpdate(s => s.SetProperty(u => u.Is_EmailOtpVerified, true)));
            return email;
        }

        /// <summary>
        /// Both accounts are approved, the rider is set Active, and its vehicle model is written
        /// directly because the registration form sends none, so ModelNumber can be checked as
        /// "CG125".
        /// </summary>
        [Fact]
        public async Task ApprovedKitchenAndRider_LogIn_WithTheirOwnIds_AndTheRidersDeviceTokenIsKept()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            // The tuple's parts are awaited left to right, so the two registrations run one after
            // the other.
            var (kitchenEmail, riderEmail) = (await RegisterAsync("kitchen"), await RegisterAsync("rider"));
            var (kitchenId, riderId) = factory.Db(c => (c.Kitchens.Single(k => k.User.Email == kitchenEmail).Id, c.Riders.Single(r => r.User.Email == riderEmail).Id));
            // These admin calls are not asserted; a failed approval shows up in the login checks
            // below.
            await Send(admin, HttpMethod.Put, $"/superadmin/kitchen/approve-kitchen?kitchenId={kitchenId}", new { accepted = true, reason = "ok" });
            await Send(admin, HttpMethod.Put, $"/superadmin/rider/approve-rider?riderId={riderId}", new { accepted = true, reason = "ok" });
            await Send(admin, HttpMethod.Put, $"/superadmin/rider/update-status?riderId={riderId}&status=Active");
            factory.Db(c => c.RiderVehicles.Where(v => v.RiderId == riderId).ExecuteUpdate(s => s.SetProperty(v => v.VehicleModel, "CG125")));
            // A unique token, so the stored value can only have come from this login.
            var device = TestData.Unique("rider-device");

            var kitchen = (await Login(kitchenEmail)).GetProperty("data").GetProperty("userData");
            var rider = await Login(riderEmail, device);

            // Comparing one tuple reports all four values together when any differs.
            Assert.Equal((kitchenId, "Ada", "Stone", "Home meals"), (kitchen.GetProperty("KitchenId").GetGuid(), kitchen.GetProperty("FirstName").GetString(), kitchen.GetProperty("LastName").GetString(), kitchen.GetProperty("Biography").GetString()));
            Assert.Equal(200, Status(rider));
            var riderData = rider.GetProperty("data").GetProperty("userData");
            Assert.Equal(riderId, riderData.GetProperty("Id").GetGuid());
            // the rider's own vehicle, rating stars and documents
            Assert.Equal((1, "CG125", JsonValueKind.Object, JsonValueKind.Array), (riderData.GetProperty("VehicalType").GetInt32(), riderData.GetProperty("ModelNumber").GetString(), riderData.GetProperty("RatingStars").ValueKind, riderData.GetProperty("Documents").ValueKind));
            // Read from the rider row after login, proving the login stored the token it was
            // given.
            Assert.Equal(device, factory.Db(c => c.Riders.Single(r => r.Id == riderId).DeviceToken));
        }

        [Fact]
        public async Task NewKitchenAndRider_ArePending_Counted_ToldSoAtLogin_AndCanBeRejected()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            // Read before and after registering, so the check depends only on the difference, not
            // on pending accounts left by earlier tests.
            async Task<(int, int)> Pending() => ((await Send(admin, HttpMethod.Get, "/superadmin/kitchen/pending")).GetProperty("data").GetInt32(), (await Send(admin, HttpMethod.Get, "/superadmin/rider/pending")).GetProperty("data").GetInt32());
            var (kitchens, riders) = await Pending();

            var (kitchenEmail, riderEmail) = (await RegisterAsync("kitchen"), await RegisterAsync("rider"));

            // Tests in one xUnit collection run one at a time, so exactly one new kitchen and one
            // new rider should be pending.
            Assert.Equal((kitchens + 1, riders + 1), await Pending());
            // The email is already verified, yet sign-in answers with the pending message instead
            // of user data.
            Assert.Equal("Your account approval is pending!", (await Login(kitchenEmail)).GetProperty("message").GetString());
            Assert.Equal("Your account approval is pending!", (await Login(riderEmail)).GetProperty("message").GetString());
            var (kitchenId, riderId) = factory.Db(c => (c.Kitchens.Single(k => k.User.Email == kitchenEmail).Id, c.Riders.Single(r => r.User.Email == riderEmail).Id));
            // accepted = false rejects, and the route still answers 200.
            Assert.Equal(200, Status(await Send(admin, HttpMethod.Put, $"/superadmin/kitchen/approve-kitchen?kitchenId={kitchenId}", new { accepted = false, reason = "no" })));
            Assert.Equal(200, Status(await Send(admin, HttpMethod.Put, $"/superadmin/rider/approve-rider?riderId={riderId}", new { accepted = false, reason = "no" })));
            // Rejection deletes the user rows, so neither email is left.
            Assert.False(factory.Db(c => c.Users.Any(u => u.Email == kitchenEmail || u.Email == riderEmail)));
        }

        [Fact]
        public async Task RegisteredCustomers_GetTheirOwnNumberAndJoiningDate_AndAKitchensNotificationIsListed()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            var rows = new List<JsonElement>();
            // Both customers get the same name, so differing numbers cannot come from the name.
            foreach (var email in new[] { TestData.Unique("ann") + "@test.local", TestData.Unique("bob") + "@test.local" })
            {
                Assert.Equal(200, Status(await Send(factory.CreateClient(), HttpMethod.Post, "/auth/register-customer", new { name = "Ann Lee", email, password = Password, confirmPassword = Password, timeZone = "UTC" })));
                // Looks the customer up by status Pending and Email search; indexing [0] throws
                // and fails the test if no row matches.
                rows.Add((await Send(admin, HttpMethod.Get, $"/superadmin/customer/all?status=Pending&key=Email&search={email}")).GetProperty("data").GetProperty("responseData")[0]);
            }
            Assert.NotEqual(rows[0].GetProperty("solvonoNum").GetString(), rows[1].GetProperty("solvonoNum").GetString());
            // A loose bound that proves the joining date was set at registration, not left at its
            // default.
            Assert.All(rows, row => Assert.True(row.GetProperty("joiningDate").GetDateTime() > DateTime.UtcNow.AddDays(-1)));

            var kitchen = factory.Db(c => TestData.AddKitchen(c));
            var orderId = factory.Db(c =>
            {
                // The order goes in directly as Pending, linking the new kitchen to the first
                // customer.
                var order = new Order { KitchenId = kitchen.Id, CustomerId = rows[0].GetProperty("id").GetGuid(), Status = OrderStatus.Pending, InvoiceNo = TestData.Unique("inv"), CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                c.Orders.Add(order);
                c.SaveChanges();
                return order.Id;
            });
            var client = await factory.ClientFor(kitchen.UserId);
            // Asking for more time on the order is the action that should leave the kitchen a
            // notification.
            Assert.Equal(200, Status(await Send(client, HttpMethod.Post, "/kitchen/create-order-time-request", new { OrderId = orderId, RquestTime = 10, Reason = "busy" })));
            var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
            // Both ends of the range are today's UTC date; the kitchen is new, so exactly one
            // notification is expected.
            var listed = await Send(client, HttpMethod.Get, $"/kitchen/notificatons?StartDate={today}&EndDate={today}&PageNumber=1&PageSize=10");
            Assert.Equal(1, listed.GetProperty("data").GetProperty("totalCount").GetInt32());
        }

        [Fact]
        public async Task GeofencePoints_AmongManyZones_ComeBackInTheOrderPosted_AndAKitchenInsideGetsTheZonesCommissions()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            // A random centre near latitude 20–21 and longitude 60–61, so the zone is new on each
            // run.
            double lat = 20 + Random.Shared.NextDouble(), lng = 60 + Random.Shared.NextDouble();
            (double lat, double lng)[] Ring(int count, double latitude, double longitude, double radius) => Enumerable.Range(0, count).Select(i => (latitude + radius * Math.Sin(i * 2 * Math.PI / count), longitude + radius * Math.Cos(i * 2 * Math.PI / count))).ToArray();
            // Twenty hexagons of radius 0.6 centred on longitude 60 at latitudes −40, −42 … −78;
            // with 2° spacing they do not overlap, and all lie far from the tested zone.
            var zones = Enumerable.Range(0, 20).ToDictionary(i => TestData.Unique("zone"), i => Ring(6, -40.0 - 2 * i, 60, 0.6));
            var name = TestData.Unique("zone");
            // Eight points at radius 0.01 around the random centre, so a kitchen at that centre
            // falls inside.
            zones[name] = Ring(8, lat, lng, 0.01);
            // Each zone's points are posted in array order, the order later expected back.
            foreach (var (zoneName, points) in zones)
                Assert.Equal(200, Status(await Send(admin, HttpMethod.Post, "/superadmin/geofencing/add", new { name = zoneName, coordinates = points.Select(p => new { p.lat, p.lng }), distance = Array.Empty<object>(), kitchenCommission = 12.5m, riderCommission = 7.5m, serviceFeeCommission = 2.5m })));
            // The unique name makes Single match just the tested zone.
            var zoneId = factory.Db(c => c.Geofences.Single(g => g.Name == name).Id);

            var zone = await Send(admin, HttpMethod.Get, $"/superadmin/geofencing/get?id={zoneId}");

            // The sequences are compared element by element with exact doubles, so both point
            // order and values must survive storage unchanged.
            Assert.Equal(zones[name], zone.GetProperty("data").GetProperty("coordinates").EnumerateArray().Select(p => (p.GetProperty("lat").GetDouble(), p.GetProperty("lng").GetDouble())));
            var kitchen = factory.Db(c => TestData.AddKitchen(c));
            // FormattableString.Invariant writes a dot as the decimal separator whatever the
            // culture, as "lat,lng".
            factory.Db(c => c.Kitchens.Where(k => k.Id == kitchen.Id).ExecuteUpdate(s => s.SetProperty(k => k.LongitudeLatitude, FormattableString.Invariant($"{lat},{lng}"))));
            // The kitchen sits inside the tested zone, so zone-data should return that zone's
            // commissions of 12.5, 7.5 and 2.5.
            var commissions = (await Send(await factory.ClientFor(kitchen.UserId), HttpMethod.Get, "/kitchen/zone-data")).GetProperty("data");
            Assert.Equal((12.5m, 7.5m, 2.5m), (commissions.GetProperty("kitchenCommission").GetDecimal(), commissions.GetProperty("riderCommission").GetDecimal(), commissions.GetProperty("serviceFeeCommission").GetDecimal()));
            // the read behind zone-data hands on every zone's points in the order stored, or the polygon crosses itself
            using var scope = factory.Services.CreateScope();
            // Calls the repository in its own scope, bypassing the route, to see every zone it
            // hands on.
            var read = await scope.ServiceProvider.GetRequiredService<IGeofencingRepository>().GetAllGeofences_WithOneKitchenAsync(kitchen.Id);
            // Only zones posted by this test are checked, since zones from other tests may also be
            // read.
            Assert.All(read.Geofences.Where(g => zones.ContainsKey(g.Name)), g => Assert.Equal(zones[g.Name], g.Coordinates.Select(c => (c.Latitude, c.Longitude))));
        }

        /// <summary>
        /// Creates an FAQ, a promotion, a geofence with one distance band and a chat message
        /// through their routes, then checks each row's CreatedAt.
        /// </summary>
        [Fact]
        public async Task RowsTheJobsMake_CarryTheTimeTheyWereMade()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            var kitchen = factory.Db(c => TestData.AddKitchen(c));
            var (question, code, zone) = (TestData.Unique("faq"), TestData.Unique("PROMO"), TestData.Unique("zone"));
            Assert.Equal(200, Status(await Send(admin, HttpMethod.Post, "/superadmin/faq/add", new { question, answer = "a" })));
            Assert.Equal(200, Status(await Send(admin, HttpMethod.Post, "/superadmin/Promotion/add", new { kitchenId = kitchen.Id, codeName = code, title = "Ten off", promoCode = code, discount = 10m, minBasketValue = 20m, promoQuantity = 5, startDate = DateTime.UtcNow, endDate = DateTime.UtcNow.AddDays(7) })));
            // A hexagon of radius 1 around (−30, 120) with one band from 0 to 5 at price 2, which
            // makes the DeliveryDistanceCharges row read below.
            Assert.Equal(200, Status(await Send(admin, HttpMethod.Post, "/superadmin/geofencing/add", new { name = zone, coordinates = Enumerable.Range(0, 6).Select(i => new { lat = -30 + Math.Sin(i * Math.PI / 3), lng = 120 + Math.Cos(i * Math.PI / 3) }), distance = new[] { new { from = 0m, to = 5m, price = 2m } } })));
            var chatId = factory.Db(c =>
            {
                // The chat's CustomerId is the user id of a delivered order's customer, built by
                // RiderServiceTests.AddOrder.
                var chat = new KitchenCustomerChat { KitchenId = kitchen.Id, CustomerId = RiderServiceTests.AddOrder(c, c.Kitchens.Find(kitchen.Id), null, OrderStatus.Delivered).Customer.UserId, CreatedAt = DateTime.UtcNow };
                c.KitchenCustomerChats.Add(chat);
                c.SaveChanges();
                return chat.Id;
            });
            // Posting one message should add exactly one history row for the chat, as Single below
            // requires.
            Assert.Equal(200, Status(await Send(await factory.ClientFor(kitchen.UserId), HttpMethod.Post, "/kitchen/add-chat-history", new { ChatMode = UserChatMode.Customer, KitcheChatId = chatId, Chatting = new[] { new { Mode = UserChatMode.User, Message = "ready" } } })));

            var dates = factory.Db(c => new[]
            {
                c.Faqs.Single(f => f.Question == question).CreatedAt, c.Promotions.Single(p => p.CodeName == code).CreatedAt, c.Geofences.Single(g => g.Name == zone).CreatedAt,
                c.DeliveryDistanceCharges.Single(d => d.Geofence.Name == zone).CreatedAt, c.KitchenCustomerChatHistories.Single(m => m.KitchenCustomerChatId == chatId).CreatedAt
            });

            // Every date must fall within the last five minutes up to now, so a default or far-off
            // value fails.
            Assert.All(dates, date => Assert.InRange(date, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow));
        }

        [Fact]
        public async Task Logout_LeavesTheTokenRefused()
        {
            // The route answers OK first, so the later 401 can only come from the logout.
            var client = await factory.ClientFor(factory.Db(c => TestData.AddKitchen(c)).UserId);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/auth/User")).StatusCode);

            Assert.Equal(200, Status(await Send(client, HttpMethod.Post, "/auth/logout")));

            // Same client and token as before, now refused.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/auth/User")).StatusCode);
        }
    }
}
