using System.Net;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.Entities;
using Solvono.Shared.Constants;
using static Solvono.Shared.Enums.GlobalEnums;
using static Solvono.Tests.SolvonoFactory;

namespace Solvono.Tests
{
    // Sign-in, a new account's states, the dates rows get, geofence points and logout, over HTTP as the apps call them
    [Collection(SolvonoCollection.Name)]
    public class SignInAndAccountStateTests(SolvonoFactory factory)
    {
        private const string Password = "Passw0rd!";

        private static int Status(JsonElement answer) => answer.GetProperty("status").GetInt32();

        private Task<JsonElement> Login(string email, string deviceToken = "device-token-1234567")
            => Send(factory.CreateClient(), HttpMethod.Post, "/auth/login", new { email, password = Password, deviceToken });

        // A kitchen or rider registered through its route, its email then verified (as the mailed link does)
        private async Task<string> RegisterAsync(string kind)
        {
            var email = TestData.Unique(kind) + "@test.local";
            var form = new MultipartFormDataContent { { new ByteArrayContent("image"u8.ToArray()) { Headers = { ContentType = new("image/png") } }, "Image", "me.png" } };
            foreach (var (name, value) in new[] { ("Email", email), ("Password", Password), ("ConfirmPassword", Password), ("TimeZone", "UTC"), ("FirstName", "Ada"), ("LastName", "Stone"), ("Name", "Ada Stone"), ("OwnerName", "Ada Stone"),
                ("Biography", "Home meals"), ("VehicalType", "0"), ("Kitchen_Timings", "{\"Timings\":[{\"DayOfWeek\":1,\"OpeningTime\":\"09:00:00\",\"ClosingTime\":\"21:00:00\",\"Status\":true}]}") })
                form.Add(new StringContent(value), name);
            Assert.Equal(200, Status(await Send(factory.CreateClient(), HttpMethod.Post, $"/auth/register-{kind}", form)));
            factory.Db(c => c.Users.Where(u => u.Email == email).ExecuteUpdate(s => s.SetProperty(u => u.Is_EmailOtpVerified, true)));
            return email;
        }

        [Fact]
        public async Task ApprovedKitchenAndRider_LogIn_WithTheirOwnIds_AndTheRidersDeviceTokenIsKept()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            var (kitchenEmail, riderEmail) = (await RegisterAsync("kitchen"), await RegisterAsync("rider"));
            var (kitchenId, riderId) = factory.Db(c => (c.Kitchens.Single(k => k.User.Email == kitchenEmail).Id, c.Riders.Single(r => r.User.Email == riderEmail).Id));
            await Send(admin, HttpMethod.Put, $"/superadmin/kitchen/approve-kitchen?kitchenId={kitchenId}", new { accepted = true, reason = "ok" });
            await Send(admin, HttpMethod.Put, $"/superadmin/rider/approve-rider?riderId={riderId}", new { accepted = true, reason = "ok" });
            await Send(admin, HttpMethod.Put, $"/superadmin/rider/update-status?riderId={riderId}&status=Active");
            var device = TestData.Unique("rider-device");

            var kitchen = (await Login(kitchenEmail)).GetProperty("data").GetProperty("userData");
            var rider = await Login(riderEmail, device);

            Assert.Equal((kitchenId, "Ada", "Stone", "Home meals"), (kitchen.GetProperty("KitchenId").GetGuid(), kitchen.GetProperty("FirstName").GetString(), kitchen.GetProperty("LastName").GetString(), kitchen.GetProperty("Biography").GetString()));
            Assert.Equal(200, Status(rider));
            Assert.Equal(riderId, rider.GetProperty("data").GetProperty("userData").GetProperty("Id").GetGuid());
            Assert.Equal(device, factory.Db(c => c.Riders.Single(r => r.Id == riderId).DeviceToken));
        }

        [Fact]
        public async Task NewKitchenAndRider_ArePending_Counted_ToldSoAtLogin_AndCanBeRejected()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            async Task<(int, int)> Pending() => ((await Send(admin, HttpMethod.Get, "/superadmin/kitchen/pending")).GetProperty("data").GetInt32(), (await Send(admin, HttpMethod.Get, "/superadmin/rider/pending")).GetProperty("data").GetInt32());
            var (kitchens, riders) = await Pending();

            var (kitchenEmail, riderEmail) = (await RegisterAsync("kitchen"), await RegisterAsync("rider"));

            Assert.Equal((kitchens + 1, riders + 1), await Pending());
            Assert.Equal("Your account approval is pending!", (await Login(kitchenEmail)).GetProperty("message").GetString());
            Assert.Equal("Your account approval is pending!", (await Login(riderEmail)).GetProperty("message").GetString());
            var (kitchenId, riderId) = factory.Db(c => (c.Kitchens.Single(k => k.User.Email == kitchenEmail).Id, c.Riders.Single(r => r.User.Email == riderEmail).Id));
            Assert.Equal(200, Status(await Send(admin, HttpMethod.Put, $"/superadmin/kitchen/approve-kitchen?kitchenId={kitchenId}", new { accepted = false, reason = "no" })));
            Assert.Equal(200, Status(await Send(admin, HttpMethod.Put, $"/superadmin/rider/approve-rider?riderId={riderId}", new { accepted = false, reason = "no" })));
            Assert.False(factory.Db(c => c.Users.Any(u => u.Email == kitchenEmail || u.Email == riderEmail)));
        }

        [Fact]
        public async Task RegisteredCustomers_GetTheirOwnNumberAndJoiningDate_AndAKitchensNotificationIsListed()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            var rows = new List<JsonElement>();
            foreach (var email in new[] { TestData.Unique("ann") + "@test.local", TestData.Unique("bob") + "@test.local" })
            {
                Assert.Equal(200, Status(await Send(factory.CreateClient(), HttpMethod.Post, "/auth/register-customer", new { name = "Ann Lee", email, password = Password, confirmPassword = Password, timeZone = "UTC" })));
                rows.Add((await Send(admin, HttpMethod.Get, $"/superadmin/customer/all?status=Pending&key=Email&search={email}")).GetProperty("data").GetProperty("responseData")[0]);
            }
            Assert.NotEqual(rows[0].GetProperty("solvonoNum").GetString(), rows[1].GetProperty("solvonoNum").GetString());
            Assert.All(rows, row => Assert.True(row.GetProperty("joiningDate").GetDateTime() > DateTime.UtcNow.AddDays(-1)));

            var kitchen = factory.Db(c => TestData.AddKitchen(c));
            var orderId = factory.Db(c =>
            {
                var order = new Order { KitchenId = kitchen.Id, CustomerId = rows[0].GetProperty("id").GetGuid(), Status = OrderStatus.Pending, InvoiceNo = TestData.Unique("inv"), CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                c.Orders.Add(order);
                c.SaveChanges();
                return order.Id;
            });
            var client = await factory.ClientFor(kitchen.UserId);
            Assert.Equal(200, Status(await Send(client, HttpMethod.Post, "/kitchen/create-order-time-request", new { OrderId = orderId, RquestTime = 10, Reason = "busy" })));
            var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
            var listed = await Send(client, HttpMethod.Get, $"/kitchen/notificatons?StartDate={today}&EndDate={today}&PageNumber=1&PageSize=10");
            Assert.Equal(1, listed.GetProperty("data").GetProperty("totalCount").GetInt32());
        }

        [Fact]
        public async Task GeofencePoints_ComeBackInTheOrderPosted_AndAKitchenInsideGetsTheZonesCommissions()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            double lat = 20 + Random.Shared.NextDouble(), lng = 60 + Random.Shared.NextDouble();
            var points = Enumerable.Range(0, 8).Select(i => new { lat = lat + Math.Sin(i * Math.PI / 4) / 100, lng = lng + Math.Cos(i * Math.PI / 4) / 100 }).ToArray();
            var name = TestData.Unique("zone");
            Assert.Equal(200, Status(await Send(admin, HttpMethod.Post, "/superadmin/geofencing/add", new { name, coordinates = points, distance = Array.Empty<object>(), kitchenCommission = 12.5m, riderCommission = 7.5m, serviceFeeCommission = 2.5m })));
            var zoneId = factory.Db(c => c.Geofences.Single(g => g.Name == name).Id);

            var zone = await Send(admin, HttpMethod.Get, $"/superadmin/geofencing/get?id={zoneId}");

            Assert.Equal(points.Select(p => (p.lat, p.lng)), zone.GetProperty("data").GetProperty("coordinates").EnumerateArray().Select(p => (p.GetProperty("lat").GetDouble(), p.GetProperty("lng").GetDouble())));
            var kitchen = factory.Db(c => TestData.AddKitchen(c));
            factory.Db(c => c.Kitchens.Where(k => k.Id == kitchen.Id).ExecuteUpdate(s => s.SetProperty(k => k.LongitudeLatitude, FormattableString.Invariant($"{lat},{lng}"))));
            var commissions = (await Send(await factory.ClientFor(kitchen.UserId), HttpMethod.Get, "/kitchen/zone-data")).GetProperty("data");
            Assert.Equal((12.5m, 7.5m, 2.5m), (commissions.GetProperty("kitchenCommission").GetDecimal(), commissions.GetProperty("riderCommission").GetDecimal(), commissions.GetProperty("serviceFeeCommission").GetDecimal()));
        }

        [Fact]
        public async Task Logout_LeavesTheTokenRefused()
        {
            var client = await factory.ClientFor(factory.Db(c => TestData.AddKitchen(c)).UserId);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/auth/User")).StatusCode);

            Assert.Equal(200, Status(await Send(client, HttpMethod.Post, "/auth/logout")));

            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/auth/User")).StatusCode);
        }
    }
}
