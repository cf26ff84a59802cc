/*
 * Checks rider-facing and super-admin endpoints end to end. Each test seeds rows through
 * factory.Db, gets an authenticated HttpClient from factory.ClientFor for a user id, and sends
 * requests through the shared Call helper. It then asserts on the answer envelope's status,
 * message and data fields. Rider rows come from RiderServiceTests.AddRider and AddOrder, so
 * expected values such as the location, the UTC time zone, the delivery fee of 3 and the grand
 * total of 20 are the ones those helpers write. Admin calls run as the seeded super admin.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.Entities;
using Solvono.Shared.Constants;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    // The rider's own profile and reviews, and the super admin's rider, kitchen and notification views, over HTTP
    [Collection(SolvonoCollection.Name)]
    public class RiderAndAdminViewsTests(SolvonoFactory factory)
    {
        /// <summary>
        /// Reuses SuperAdminJobsTests.Call so every test here builds and reads requests the same
        /// way. The body may be a multipart form or a plain anonymous object, and the tests pass
        /// both.
        /// </summary>
        private static Task<JsonElement> Call(HttpClient client, HttpMethod method, string url, object body = null) => SuperAdminJobsTests.Call(client, method, url, body);
        /// <summary>
        /// Takes the payload out of the answer envelope. GetProperty throws KeyNotFoundException
        /// when there is no data property, so an answer without a payload fails the test at this
        /// point.
        /// </summary>
        private static JsonElement Data(JsonElement answer) => answer.GetProperty("data");

        /// <summary>
        /// Runs as the super admin whose user key is seeded by SolvonoInitialData, so the
        /// superadmin routes accept the calls.
        /// </summary>
        private Task<HttpClient> AdminClient() => factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);

        [Fact]
        public async Task RiderMe_ShowsThePersonalInfo_Address_Location_TimeZone_Images_Papers_Flags_Documents_Vehicle_WalletAndRatingTheRiderHas()
        {
            // Seeds a rider with a wallet balance of 12.5 and every paper, flag and notification
            // field filled, so the me view can be checked field by field against known values.
            var rider = factory.Db(c =>
            {
                var r = RiderServiceTests.AddRider(c, balance: 12.5m);
                (r.Image, r.Front, r.Back, r.FoodHandlersPermit, r.SocialSecurityNumber, r.InsuranceCard, r.IsInsuredBy, r.Is_Online, r.DeviceToken)
                    = ("riders/me.png", "riders/front.png", "riders/back.png", "FHP-7", "SSN-7", "INS-7", "Acme Cover", true, "device-token-7");
                (r.User.Send_Email, r.User.Send_SMS, r.User.Send_Push) = (true, true, true);
                // The vehicle model stored here is read back from me as ModelNumber.
                c.RiderVehicles.Add(new RiderVehicle { RiderId = r.Id, VehicleModel = "CB 125" });
                // The document's image path is read back as Documents[0].image.
                c.RiderDocuments.Add(new RiderDocuments { RiderId = r.Id, Title = "Licence", Image = "riders/documents/licence.png", CreatedAt = DateTime.UtcNow });
                // A completed order gives the review a real customer and order to point at.
                var order = RiderServiceTests.AddOrder(c, TestData.AddKitchen(c), r.Id, OrderStatus.Completed);
                // With this single four-star review, the rating is 4, totalRatingCount is 1 and
                // only totalFour counts 1.
                c.CustomerRiderReviews.Add(new CustomerRiderReview { CustomerId = order.CustomerId, OrderId = order.Id, RiderId = r.Id, Rating = Rating.Four, CreatedAt = DateTime.UtcNow });
                c.SaveChanges();
                return r;
            });
            var client = await factory.ClientFor(rider.UserId);

            // The writes go through the real endpoints before me is read, so the read shows what
            // those writes stored. Personal info is sent as a multipart form, while addresses take
            // a JSON-style object.
            await Call(client, HttpMethod.Put, "rider/personal-info", new MultipartFormDataContent { { new StringContent("Ravi"), "FirstName" }, { new StringContent("Night rides"), "Biography" } });
            await Call(client, HttpMethod.Put, "rider/addresses", new { Address1 = "Flat 3", PostCode = "HB2 7QT" });
            var me = Data(await Call(client, HttpMethod.Get, "rider/me"));

            // LongitudeLatitude and TimeZone are not touched by either update, so they still hold
            // AddRider's values.
            Assert.Equal(("Ravi", "Night rides", "51.5,-0.12", "UTC", "CB 125"), (me.GetProperty("FirstName").GetString(), me.GetProperty("Biography").GetString(),
                me.GetProperty("LongitudeLatitude").GetString(), me.GetProperty("TimeZone").GetString(), me.GetProperty("ModelNumber").GetString()));
            Assert.Equal("riders/documents/licence.png", me.GetProperty("Documents")[0].GetProperty("image").GetString());
            // CreatedAt is compared by date only, since the rider row was created moments earlier
            // in this test.
            Assert.Equal(("Flat 3", "HB2 7QT", DateTime.UtcNow.Date), (me.GetProperty("Address1").GetString(), me.GetProperty("PostCode").GetString(), me.GetProperty("CreatedAt").GetDateTime().Date));
            // Contains rather than Equal lets the answer return each stored image path inside a
            // longer value, as long as the file name is kept.
            Assert.All(new[] { ("Image", "me.png"), ("Front", "front.png"), ("Back", "back.png") }, p => Assert.Contains(p.Item2, me.GetProperty(p.Item1).GetString()));
            Assert.Equal(("FHP-7", "SSN-7", "INS-7", "Acme Cover", "device-token-7"), (me.GetProperty("FoodHandlersPermit").GetString(), me.GetProperty("SocialSecurityNumber").GetString(),
                me.GetProperty("InsuranceCard").GetString(), me.GetProperty("IsInsuredBy").GetString(), me.GetProperty("DeviceToken").GetString()));
            // All four flags were set to true at seeding.
            Assert.Equal((true, true, true, true), (me.GetProperty("Is_Online").GetBoolean(), me.GetProperty("Send_Email").GetBoolean(), me.GetProperty("Send_SMS").GetBoolean(), me.GetProperty("Send_Push").GetBoolean()));
            // WalletBalance comes from the wallet AddRider created with the given balance.
            Assert.Equal((12.5m, 4m, 1, 1), (me.GetProperty("WalletBalance").GetDecimal(), me.GetProperty("Rating").GetDecimal(), me.GetProperty("totalRatingCount").GetInt32(), me.GetProperty("RatingStars").GetProperty("totalFour").GetInt32()));
        }

        [Fact]
        public async Task RiderReviewToCustomer_GivenTwice_IsAnsweredReviewAlreadyAdded()
        {
            // One completed order gives the rider a customer and an order to review.
            var (rider, order) = factory.Db(c => { var r = RiderServiceTests.AddRider(c); return (r, RiderServiceTests.AddOrder(c, TestData.AddKitchen(c), r.Id, OrderStatus.Completed)); });
            var client = await factory.ClientFor(rider.UserId);
            // The same review body is sent twice, so the second call hits the duplicate check.
            var review = new { order.CustomerId, OrderId = order.Id };

            // The first review is accepted, which shows as status 200 inside the envelope.
            Assert.Equal(200, (await Call(client, HttpMethod.Post, "rider/add-review-to-customer", review)).GetProperty("status").GetInt32());
            var again = await Call(client, HttpMethod.Post, "rider/add-review-to-customer", review);

            // The repeat is refused through the envelope's status and exact message, not by a
            // thrown error.
            Assert.Equal((400, "Review already added!"), (again.GetProperty("status").GetInt32(), again.GetProperty("message").GetString()));
        }

        [Fact]
        public async Task AdminRiderViews_ListRowsCarryTheRidersIdAndCreation_AndDetailsCountTheDeliveryTheRiderCompleted()
        {
            var (rider, order) = factory.Db(c =>
            {
                // The kitchen is given an active wallet before its order is completed.
                var kitchen = TestData.AddKitchen(c);
                c.Wallets.Add(new Wallet { UserId = kitchen.UserId, IsActive = true, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow });
                var r = RiderServiceTests.AddRider(c);
                // The rider is read back with its User so the admin list can be searched by the
                // user's email.
                return (c.Riders.Include(x => x.User).Single(x => x.Id == r.Id), RiderServiceTests.AddOrder(c, kitchen, r.Id, OrderStatus.OutForDelivery));
            });
            // Completing the out-for-delivery order as the rider gives the admin details one
            // delivered order to count.
            await Call(await factory.ClientFor(rider.UserId), HttpMethod.Post, "rider/order-complete", new MultipartFormDataContent { { new StringContent(order.Id.ToString()), "OrderId" } });
            var admin = await AdminClient();

            // Searching by this rider's email makes responseData[0] this rider, whatever other
            // riders the shared database holds.
            var row = Data(await Call(admin, HttpMethod.Get, $"superadmin/rider/all?status=Active&key=Email&search={rider.User.Email}")).GetProperty("responseData")[0];
            var details = Data(await Call(admin, HttpMethod.Get, $"superadmin/rider/get-rider?riderId={rider.Id}"));

            Assert.Equal((rider.Id, DateTime.UtcNow.Date), (row.GetProperty("id").GetGuid(), row.GetProperty("createdAt").GetDateTime().Date));
            // formattedCreatedAt uses the "MMMM dd, yyyy" pattern, which for example gives
            // "January 02, 2024".
            Assert.Equal((rider.Id, DateTime.UtcNow.ToString("MMMM dd, yyyy")), (details.GetProperty("viewModel").GetProperty("id").GetGuid(), details.GetProperty("viewModel").GetProperty("formattedCreatedAt").GetString()));
            // With AddOrder's values, the one completed order counts as one delivery, with the
            // delivery fee of 3 as total earning and the grand total of 20 as revenue.
            Assert.Equal((1, 3m, 20m), (details.GetProperty("deliveredOrder").GetInt32(), details.GetProperty("totalEarning").GetDecimal(), details.GetProperty("revenue").GetDecimal()));
        }

        [Fact]
        public async Task AdminKitchenList_FormatsTheCreationTime_NotTheUpdateTime()
        {
            // A fixed creation time of 2 January 2024, 10:00 UTC, differs from the update time set
            // at seeding, so the formatted text shows which field was used.
            var kitchen = factory.Db(c => { var k = TestData.AddKitchen(c); k.CreatedAt = new DateTime(2024, 1, 2, 10, 0, 0, DateTimeKind.Utc); c.SaveChanges(); return k; });

            var row = Data(await Call(await AdminClient(), HttpMethod.Get, $"superadmin/kitchen/all?status=Active&key=title&search={kitchen.Name}")).GetProperty("responseData")[0];

            // The prefix expects day before month. A month-first format would begin 01/02/2024
            // instead.
            Assert.StartsWith("02/01/2024", row.GetProperty("formattedCreatedAt").GetString());
        }

        [Fact]
        public async Task KitchenImages_AreTheCallingKitchensOwn()
        {
            var kitchen = factory.Db(c =>
            {
                var k = TestData.AddKitchen(c);
                // The kitchen's user is marked email-verified before a client is made for it.
                c.Users.Single(u => u.Id == k.UserId).Is_EmailOtpVerified = true;
                c.KitchenImages.Add(new KitchenImage { KitchenId = k.Id, Path = "kitchens/images/stove.png", CreatedAt = DateTime.UtcNow });
                c.SaveChanges();
                return k;
            });

            // The kitchen's own client is used, so the images listed are those of the calling
            // kitchen.
            var images = Data(await Call(await factory.ClientFor(kitchen.UserId), HttpMethod.Get, "kitchen/images"));

            // Exactly one is listed, which is the image seeded for this kitchen.
            Assert.Equal(1, images.GetArrayLength());
        }

        [Fact]
        public async Task AdminNotifications_WithNoFilter_GetTheServicesOwnErrorAnswer()
        {
            // No query filter is passed at all.
            var answer = await Call(await AdminClient(), HttpMethod.Get, "superadmin/AdminNotifications/all");

            // The failure comes back as an envelope with status 500 and a message that starts with
            // the service's own error text.
            Assert.Equal(500, answer.GetProperty("status").GetInt32());
            Assert.StartsWith("An error occurred while retrieving AdminNotifications", answer.GetProperty("message").GetString());
        }
    }
}
