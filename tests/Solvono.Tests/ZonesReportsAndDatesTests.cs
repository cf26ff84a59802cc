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
    // Zone points among many zones, the report's new riders and the dates new rows get (issue 22), over HTTP as the apps call them
    [Collection(SolvonoCollection.Name)]
    public class ZonesReportsAndDatesTests(SolvonoFactory factory)
    {
        private static int Status(JsonElement answer) => answer.GetProperty("status").GetInt32();

        private static (double lat, double lng)[] Hexagon(double lat, double lng) => Enumerable.Range(0, 6).Select(i => (lat + 0.6 * Math.Sin(i * Math.PI / 3), lng + 0.6 * Math.Cos(i * Math.PI / 3))).ToArray();

        private static object Zone(string name, (double lat, double lng)[] points, decimal kitchenCommission = 12.5m, object[] distance = null) => new
        {
            name, distance = distance ?? [], kitchenCommission, riderCommission = 7.5m, serviceFeeCommission = 2.5m, coordinates = points.Select(p => new { p.lat, p.lng })
        };

        [Fact]
        public async Task AmongManyZones_PointsComeBackInStoredOrder_AndAKitchenInsideGetsItsZonesCommission()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            var zones = Enumerable.Range(0, 21).ToDictionary(i => TestData.Unique("zone"), i => Hexagon(-40.0 - 2 * i, 60));
            foreach (var (name, points) in zones)
                Assert.Equal(200, Status(await Send(admin, HttpMethod.Post, "/superadmin/geofencing/add", Zone(name, points, name == zones.Keys.Last() ? 15m : 10m))));
            var kitchen = factory.Db(c => TestData.AddKitchen(c));
            factory.Db(c => c.Kitchens.Where(k => k.Id == kitchen.Id).ExecuteUpdate(s => s.SetProperty(k => k.LongitudeLatitude, "-79.78,60.38")));

            var answer = await Send(await factory.ClientFor(kitchen.UserId), HttpMethod.Get, "/kitchen/zone-data");

            Assert.Equal(15m, answer.GetProperty("data").GetProperty("kitchenCommission").GetDecimal());
            // the read behind it hands on every zone's points in the order stored (the polygon crosses itself otherwise)
            using var scope = factory.Services.CreateScope();
            var read = await scope.ServiceProvider.GetRequiredService<IGeofencingRepository>().GetAllGeofences_WithOneKitchenAsync(kitchen.Id);
            Assert.All(read.Geofences.Where(g => zones.ContainsKey(g.Name)), g => Assert.Equal(zones[g.Name], g.Coordinates.Select(c => (c.Latitude, c.Longitude))));
        }

        [Fact]
        public async Task Reports_CountARiderWhoJoinedToday()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            async Task<int> NewRiders() => (await Send(admin, HttpMethod.Get, "/superadmin/reports/all?FilterBy=ThisDay")).GetProperty("data").GetProperty("newRiders").GetProperty("count").GetInt32();
            var before = await NewRiders();

            factory.Db(c => RiderServiceTests.AddRider(c));

            Assert.Equal(before + 1, await NewRiders());
        }

        [Fact]
        public async Task RowsTheJobsMake_CarryTheTimeTheyWereMade()
        {
            var admin = await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            var kitchen = factory.Db(c => TestData.AddKitchen(c));
            var (question, code, zone) = (TestData.Unique("faq"), TestData.Unique("PROMO"), TestData.Unique("zone"));
            Assert.Equal(200, Status(await Send(admin, HttpMethod.Post, "/superadmin/faq/add", new { question, answer = "a" })));
            Assert.Equal(200, Status(await Send(admin, HttpMethod.Post, "/superadmin/Promotion/add", new { kitchenId = kitchen.Id, codeName = code, title = "Ten off", promoCode = code, discount = 10m, minBasketValue = 20m, promoQuantity = 5, startDate = DateTime.UtcNow, endDate = DateTime.UtcNow.AddDays(7) })));
            Assert.Equal(200, Status(await Send(admin, HttpMethod.Post, "/superadmin/geofencing/add", Zone(zone, Hexagon(-30, 120), distance: [new { from = 0m, to = 5m, price = 2m }]))));
            var chatId = factory.Db(c =>
            {
                var chat = new KitchenCustomerChat { KitchenId = kitchen.Id, CustomerId = RiderServiceTests.AddOrder(c, c.Kitchens.Find(kitchen.Id), null, OrderStatus.Delivered).Customer.UserId, CreatedAt = DateTime.UtcNow };
                c.KitchenCustomerChats.Add(chat);
                c.SaveChanges();
                return chat.Id;
            });
            Assert.Equal(200, Status(await Send(await factory.ClientFor(kitchen.UserId), HttpMethod.Post, "/kitchen/add-chat-history", new { ChatMode = UserChatMode.Customer, KitcheChatId = chatId, Chatting = new[] { new { Mode = UserChatMode.User, Message = "ready" } } })));

            var dates = factory.Db(c => new[]
            {
                c.Faqs.Single(f => f.Question == question).CreatedAt, c.Promotions.Single(p => p.CodeName == code).CreatedAt, c.Geofences.Single(g => g.Name == zone).CreatedAt,
                c.DeliveryDistanceCharges.Single(d => d.Geofence.Name == zone).CreatedAt, c.KitchenCustomerChatHistories.Single(m => m.KitchenCustomerChatId == chatId).CreatedAt
            });

            Assert.All(dates, date => Assert.InRange(date, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow));
        }
    }
}
