/*
 * Drives the super admin's HTTP routes end to end through the factory's client. ClientFor issues a
 * JWT for a stored user and returns a client that sends it as a bearer token. Call sends each
 * request, logs it to a temp file, requires an HTTP success and returns the parsed JSON, so
 * outcomes such as 400, 404 or 409 are read from the body's status field. Db runs each seed step
 * or lookup in a fresh scope. Ids of created rows are read back from the database and carried into
 * the later steps of each test.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Shared.Constants;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    // The super admin's jobs over HTTP, as the admin panel calls them
    [Collection(SolvonoCollection.Name)]
    public class SuperAdminJobsTests(SolvonoFactory factory)
    {
        /// <summary>
        /// The user must already exist, since SingleAsync throws otherwise. The lookup scope is
        /// disposed before returning, while the client and its bearer header live on.
        /// </summary>
        private async Task<HttpClient> ClientFor(Guid userId)
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var user = await context.Users.SingleAsync(u => u.Id == userId);
            var token = await scope.ServiceProvider.GetRequiredService<IJwtToken>().GenerateToken(user, default);
            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return client;
        }

        private Task<HttpClient> AdminClient() => ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);

        internal static async Task<JsonElement> Call(HttpClient client, HttpMethod method, string url, object body = null)
        {
            var request = new HttpRequestMessage(method, url);
            // An HttpContent such as a multipart form is sent as it is, and any other non-null
            // body is sent as JSON. A null body sends no content.
            if (body is HttpContent content) request.Content = content;
            else if (body != null) request.Content = JsonContent.Create(body);
            var response = await client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // Every call appends one line to solvono-admin-routes.txt in the temp folder, with the
            // response text cut to its first 300 characters.
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "solvono-admin-routes.txt"),
                $"{method} {url} {(body is HttpContent ? "(form)" : JsonSerializer.Serialize(body))} -> HTTP {(int)response.StatusCode} {(text.Length > 300 ? text[..300] : text)}\n");
            // A non-success HTTP code fails the test with the full response text. Routes that
            // answer errors only inside the JSON envelope still pass this check.
            Assert.True(response.IsSuccessStatusCode, $"{method} {url}: HTTP {(int)response.StatusCode} {text}");
            // Clone gives an element that no longer depends on the parsed JsonDocument.
            return JsonDocument.Parse(text).RootElement.Clone();
        }

        /// <summary>
        /// Reads the status field of the JSON envelope, which carries outcomes like 404 while the
        /// HTTP status stays a success.
        /// </summary>
        private static int Status(JsonElement answer) => answer.GetProperty("status").GetInt32();

        /// <summary>
        /// Each call gets a new scope and context, disposed on return. The query must therefore
        /// finish inside, for example with Single or SaveChanges, and any entity it returns is no
        /// longer tracked.
        /// </summary>
        private T Db<T>(Func<ApplicationDbContext, T> query)
        {
            using var scope = factory.Services.CreateScope();
            return query(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
        }

        /// <summary>
        /// The kitchen comes back untracked. Only its Id, Name and UserId are used afterwards, in
        /// requests and direct database updates.
        /// </summary>
        private Kitchen NewKitchen() => Db(context => TestData.AddKitchen(context));

        [Fact]
        public async Task Promotions_AddListGetUpdateStatusDelete()
        {
            var admin = await AdminClient();
            var kitchen = NewKitchen();
            var code = TestData.Unique("PROMO");
            var promo = new { kitchenId = kitchen.Id, codeName = code, title = "Ten off", promoCode = code, discount = 10m, minBasketValue = 20m, promoQuantity = 5, startDate = DateTime.UtcNow, endDate = DateTime.UtcNow.AddDays(7) };
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Post, "/superadmin/Promotion/add", promo)));
            // The new promotion is found by its code, which TestData.Unique makes distinct for
            // this test.
            var id = Db(c => c.Promotions.Single(p => p.CodeName == code).Id);
            await Call(admin, HttpMethod.Get, "/superadmin/Promotion/all?PageNumber=1&PageSize=10&key=Title&search=" + code);
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, $"/superadmin/Promotion/{id}")));
            // promo with { … } copies the anonymous body, changing only the title and the
            // discount.
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/Promotion/update/{id}", promo with { title = "Twelve off", discount = 12m })));
            // The promotion id is sent both in the route and as the Id query value.
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/Promotion/update-status/{id}?Id={id}&status=Active", null)));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Delete, $"/superadmin/Promotion/{id}")));
            // An unknown id still answers with an HTTP success, carrying 404 in the body's status.
            Assert.Equal(404, Status(await Call(admin, HttpMethod.Get, $"/superadmin/Promotion/{Guid.NewGuid()}")));
        }

        [Fact]
        public async Task Refunds_AddListGetUpdateDelete()
        {
            var admin = await AdminClient();
            var kitchen = NewKitchen();
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Post, "/superadmin/Refund/add", new { kitchenId = kitchen.Id, activeOrders = 3m, pendingOrder = 1m })));
            var id = Db(c => c.Refunds.Single(r => r.KitchenId == kitchen.Id).Id);
            await Call(admin, HttpMethod.Get, "/superadmin/Refund/all?PageNumber=1&PageSize=10");
            // The stored values 3 and 1 come back under data in camelCase names.
            var refund = await Call(admin, HttpMethod.Get, $"/superadmin/Refund/getby/{id}");
            Assert.Equal(3m, refund.GetProperty("data").GetProperty("activeOrders").GetDecimal());
            Assert.Equal(1m, refund.GetProperty("data").GetProperty("pendingOrder").GetDecimal());
            // The update body repeats the id and the kitchen and changes both counts.
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/Refund/update/{id}", new { id, kitchenId = kitchen.Id, activeOrders = 4m, pendingOrder = 0m })));
            await Call(admin, HttpMethod.Get, "/superadmin/Refund/all-kitchens");
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Delete, $"/superadmin/Refund/{id}")));
        }

        [Fact]
        public async Task Banners_WithImage_AddListGetUpdateStatusDelete()
        {
            var admin = await AdminClient();
            var kitchen = NewKitchen();
            var title = TestData.Unique("banner");
            // Builds a new multipart form for each request: five text fields plus a three-byte
            // body labelled image/png, sent as the Image file named after the title.
            MultipartFormDataContent Form(string t)
            {
                var form = new MultipartFormDataContent
                {
                    { new StringContent(kitchen.Id.ToString()), "KitchenId" }, { new StringContent(t), "Title" }, { new StringContent("d"), "Description" },
                    { new StringContent(DateTime.UtcNow.ToString("o")), "StartDate" }, { new StringContent(DateTime.UtcNow.AddDays(3).ToString("o")), "EndDate" }
                };
                var image = new ByteArrayContent(new byte[] { 1, 2, 3 });
                image.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                form.Add(image, "Image", t + ".png");
                return form;
            }
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Post, "/superadmin/banner/add", Form(title))));
            var banner = Db(c => c.Banners.Single(b => b.Title == title));
            // The upload leaves the saved banner with a non-empty image path.
            Assert.False(string.IsNullOrEmpty(banner.Image));
            await Call(admin, HttpMethod.Get, "/superadmin/banner/all?PageNumber=1&PageSize=10");
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, $"/superadmin/banner/get?id={banner.Id}")));
            // The update sends a fresh form, image included, with the title changed.
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/banner/update?Id={banner.Id}", Form(title + "x"))));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/banner/update-status/{banner.Id}?Id={banner.Id}&status=Inactive", null)));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Delete, $"/superadmin/banner/{banner.Id}")));
        }

        [Fact]
        public async Task Billing_PlansAndKitchenTransactions()
        {
            var admin = await AdminClient();
            var name = TestData.Unique("plan");
            // Features go as a string array. After the update the plan's features are replaced by
            // the single entry "c".
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Post, "/superadmin/Billing/add", new { name, description = "d", price = 9.99m, durationInMonths = 1, features = new[] { "a", "b" } })));
            var id = Db(c => c.BillingPlans.Single(b => b.Name == name).Id);
            await Call(admin, HttpMethod.Get, "/superadmin/Billing/all");
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, $"/superadmin/Billing/getby/{id}")));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/Billing/update/{id}", new { id, name, description = "d2", price = 19.99m, durationInMonths = 2, features = new[] { "c" } })));
            var kitchen = NewKitchen();
            var invoice = TestData.Unique("INV");
            // Seeds a Delivered order for a new customer user with a paid PaymentTransaction
            // attached. One SaveChanges inserts the user, customer, order and transaction, and the
            // transaction's Id is read afterwards.
            var transactionId = Db(c =>
            {
                var user = new User { Name = TestData.Unique("customer"), Email = TestData.Unique("customer") + "@test.local", RoleId = SolvonoInitialData.SolvonoRoles.Customer_Role_Key, Status = UserStatus.Active, TimeZone = "UTC", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                var order = new Order { KitchenId = kitchen.Id, Customer = new Customer { User = user, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow }, InvoiceNo = invoice, Status = OrderStatus.Delivered, GrandTotal = 42.5m, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                order.PaymentTransaction = new PaymentTransaction { User = user, Amount = 42.5m, IsPaid = true, TransactionDate = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                c.Orders.Add(order);
                c.SaveChanges();
                return order.PaymentTransaction.Id;
            });
            await Call(admin, HttpMethod.Get, "/superadmin/Billing/all-kitchen-trancations");
            // The download route answers plain CSV text rather than the JSON envelope. It
            // therefore bypasses Call and is logged separately, with newlines replaced by " | ".
            var csv = await admin.GetStringAsync($"/superadmin/Billing/DownloadTransaction/{transactionId}");
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "solvono-admin-routes.txt"), $"GET /superadmin/Billing/DownloadTransaction/{{id}} -> {csv.Replace("\n", " | ")}\n");
            // The CSV must show the order's kitchen name and the amount 42.5.
            Assert.Contains(kitchen.Name, csv);
            Assert.Contains("42.5", csv);
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Delete, $"/superadmin/Billing/{id}")));
        }

        [Fact]
        public async Task Faqs_AddGetUpdateDelete()
        {
            var admin = await AdminClient();
            var question = TestData.Unique("q");
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Post, "/superadmin/faq/add", new { question, answer = "a" })));
            var id = Db(c => c.Faqs.Single(f => f.Question == question).Id);
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, $"/superadmin/faq/get?id={id}")));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, "/superadmin/faq/update", new { id, question, answer = "b" })));
            await Call(admin, HttpMethod.Get, "/superadmin/faq/all");
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Delete, $"/superadmin/faq/delete?id={id}")));
        }

        [Fact]
        public async Task Taxes_AddListUpdateStatusDelete()
        {
            var admin = await AdminClient();
            var name = TestData.Unique("tax");
            var added = await Call(admin, HttpMethod.Post, "/superadmin/tax/add", new { name, percentage = 5m });
            Assert.Equal(200, Status(added));
            // The add route returns the new tax's id directly as data.
            var id = added.GetProperty("data").GetGuid();
            await Call(admin, HttpMethod.Get, "/superadmin/tax/all?PageNumber=1&PageSize=10");
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, "/superadmin/tax/update", new { id, name, percentage = 7.5m })));
            // The status change is sent as a JSON body with isActive, not as route or query
            // values.
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, "/superadmin/tax/update-status", new { id, isActive = true })));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Delete, $"/superadmin/tax/delete?id={id}")));
        }

        [Fact]
        public async Task Geofences_ChargesAndDefaultCommissions()
        {
            var admin = await AdminClient();
            var name = TestData.Unique("zone");
            // A square of four corners, one degree on each side, makes a valid zone.
            var square = new[] { new { lat = 51.0, lng = -1.0 }, new { lat = 51.0, lng = 1.0 }, new { lat = 52.0, lng = 1.0 }, new { lat = 52.0, lng = -1.0 } };
            // One distance band from 0 to 5 priced at 2.5, plus the three commission rates. The
            // update below reuses this body with only kitchenCommission changed.
            var zone = new { name, coordinates = square, distance = new[] { new { from = 0m, to = 5m, price = 2.5m } }, kitchenCommission = 12m, riderCommission = 8m, serviceFeeCommission = 3m };
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Post, "/superadmin/geofencing/add", zone)));
            var id = Db(c => c.Geofences.Single(g => g.Name == name).Id);
            await Call(admin, HttpMethod.Get, "/superadmin/geofencing/all?PageNumber=1&PageSize=10");
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, $"/superadmin/geofencing/get?id={id}")));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/geofencing/update?id={id}", zone with { kitchenCommission = 15m })));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/geofencing/update-status?id={id}&status=Inactive", null)));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Post, "/superadmin/geofencing/delivery-charges", new { from = 0m, to = 3m, price = 1.5m })));
            // The charge updated, switched off and deleted below is the first entry the list
            // returns.
            var charges = await Call(admin, HttpMethod.Get, "/superadmin/geofencing/delivery-charges");
            var chargeId = charges.GetProperty("data")[0].GetProperty("id").GetGuid();
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, "/superadmin/geofencing/delivery-charges", new { id = chargeId, price = 2m })));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, "/superadmin/geofencing/delivery-charges/status", new { id = chargeId, status = false })));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Delete, $"/superadmin/geofencing/delivery-charges?id={chargeId}")));
            var commissions = await Call(admin, HttpMethod.Get, "/superadmin/geofencing/default-commissions");
            // Default commissions are a single record, read first for its id and then updated with
            // all three rates set to 10.
            var commissionsId = commissions.GetProperty("data").GetProperty("id").GetGuid();
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, "/superadmin/geofencing/default-commissions", new { id = commissionsId, kitchenCommission = 10m, riderCommission = 10m, serviceFeeCommission = 10m })));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Delete, $"/superadmin/geofencing/delete?id={id}")));
        }

        [Fact]
        public async Task DashboardReportsNotificationsAndProfile()
        {
            var admin = await AdminClient();
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, "/superadmin/dashboard/kpis?FilterBy=CurrentMonth")));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, "/superadmin/dashboard/transactions?FilterBy=CurrentMonth")));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, "/superadmin/dashboard/visitors?FilterBy=CurrentMonth")));
            // with no period the counts are of all time
            NewKitchen();
            // Without FilterBy, counts cover all time. The kitchen added just before means
            // totalKitchens.currentCount, sent as a string, cannot be "0".
            Assert.NotEqual("0", (await Call(admin, HttpMethod.Get, "/superadmin/dashboard/kpis")).GetProperty("data").GetProperty("totalKitchens").GetProperty("currentCount").GetString());
            // Deleting transactions for an unknown user only has to answer with an HTTP success.
            await Call(admin, HttpMethod.Delete, $"/superadmin/dashboard/transactions?userId={Guid.NewGuid()}");
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, "/superadmin/reports/all?FilterBy=ThisMonth")));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, "/superadmin/AdminNotifications/all?FilterBy=Today")));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, "/superadmin/admin/me")));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, "/superadmin/admin/device-token?devicetoken=" + TestData.Unique("device"), null)));
            // The profile form sets IsImageUpdate and IsPasswordUpdate to false, so neither an
            // image nor a password field is sent.
            var profile = new MultipartFormDataContent { { new StringContent("Super Admin"), "Name" }, { new StringContent("+15550001111"), "Phone" }, { new StringContent("false"), "IsImageUpdate" }, { new StringContent("false"), "IsPasswordUpdate" }, { new StringContent("UTC"), "Timezone" },
                { new StringContent(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Email), "Email" }, { new StringContent("USD"), "Currency" }, { new StringContent("1"), "City" }, { new StringContent("1"), "State" }, { new StringContent("1"), "Country" } };
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, "/superadmin/admin/update-profile", profile)));
        }

        [Fact]
        public async Task RolesAndSubAdmins()
        {
            var admin = await AdminClient();
            var roleName = TestData.Unique("role");
            // The role's name is passed as a query value, and the new role is found by that name.
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Post, "/superadmin/role?Name=" + roleName, null)));
            var roleId = Db(c => c.Roles.Single(r => r.Name == roleName).Id);
            // The module is chosen as the first by name, so its id is known when the sub-admin's
            // permissions are checked.
            var moduleId = Db(c => c.Modules.OrderBy(m => m.Name).First().Id);
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Post, "/superadmin/role/add-permissions", new { roleId, permissions = new[] { new { moduleId, isView = true } } })));
            // The update replaces the role's permission with view plus delete. The checks at the
            // end expect exactly this one permission, with no create or update right.
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, "/superadmin/role/update-permissions", new { roleId, permissions = new[] { new { moduleId, isView = true, isDelete = true } } })));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, $"/superadmin/role/getby/{roleId}")));
            await Call(admin, HttpMethod.Get, "/superadmin/role/getall-permissions?PageNumber=1&PageSize=10");
            await Call(admin, HttpMethod.Get, "/superadmin/role/all?PageNumber=1&PageSize=10");
            await Call(admin, HttpMethod.Get, "/superadmin/role/access");
            await Call(admin, HttpMethod.Get, "/superadmin/role/roleddl");
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/role?Id={roleId}&Name={roleName}b", null)));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/role/status?Id={roleId}&status=true", null)));

            var email = TestData.Unique("subadmin") + "@test.local";
            // The sub-admin is created with the new role, passing both its id and its name.
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Post, "/superadmin/users", new { email, name = "Sub", roleId, roleName, timeZone = "UTC" })));
            var userId = Db(c => c.Users.Single(u => u.Email == email).Id);
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, $"/superadmin/users/getby{userId}")));
            await Call(admin, HttpMethod.Get, "/superadmin/users/all?PageNumber=1&PageSize=10");
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/users/update?Id={userId}&Name=Sub%20Two&RoleId={roleId}", null)));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/users/status?Id={userId}&status={(int)UserStatus.Active}", null)));

            // the invited user verifies the email through auth; done here in the database
            Db(c => c.Users.Where(u => u.Id == userId).ExecuteUpdate(u => u.SetProperty(x => x.Is_EmailOtpVerified, true)));
            // After the email flag is set, a token is issued for the sub-admin and its client is
            // used for the next requests.
            var subAdmin = await ClientFor(userId);
            // a paid order of this month is listed for the sub-admin with the currency's symbol
            Db(c => { var order = RiderServiceTests.AddOrder(c, TestData.AddKitchen(c), null, OrderStatus.Completed); c.PaymentTransactions.Add(new PaymentTransaction { Order = order, UserId = order.Customer.UserId, Amount = 14, IsPaid = true }); return c.SaveChanges(); });
            var transactions = await Call(subAdmin, HttpMethod.Get, "/superadmin/dashboard/transactions?FilterBy=CurrentMonth");
            // Each listed amount is text that begins with "$".
            Assert.All(transactions.GetProperty("data").EnumerateArray(), t => Assert.StartsWith("$", t.GetProperty("amount").GetString()));
            var me = await Call(subAdmin, HttpMethod.Get, "/superadmin/admin/me");
            Assert.False(me.GetProperty("data").GetProperty("isSuperAdmin").GetBoolean());
            var permission = Assert.Single(me.GetProperty("data").GetProperty("permissions").EnumerateArray());
            Assert.Equal(moduleId, permission.GetProperty("moduleId").GetGuid());
            Assert.True(permission.GetProperty("isView").GetBoolean());
            Assert.True(permission.GetProperty("isDelete").GetBoolean());
            Assert.False(permission.GetProperty("isCreate_Update").GetBoolean());
            // the sub-admin's role has its own name, and the all-users policy still lets it in
            Assert.Equal(200, Status(await Call(subAdmin, HttpMethod.Get, "/category?PageNumber=1&PageSize=10")));

            // The sub-admin user is deleted first. The role deletion after it only has to answer
            // with an HTTP success.
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Delete, $"/superadmin/users/delete?id={userId}")));
            await Call(admin, HttpMethod.Delete, $"/superadmin/role/delete?Id={roleId}");
        }

        [Fact]
        public async Task Reports_CountNewAndBlockedKitchensOfThePeriod_AndNewRiders()
        {
            var admin = await AdminClient();
            // Reads this month's report: new kitchens with their previous-period count, blocked
            // kitchens, and new riders.
            async Task<(int New, int Blocked, int PreNew, int NewRiders)> Counts()
            {
                var data = (await Call(admin, HttpMethod.Get, "/superadmin/reports/all?FilterBy=ThisMonth")).GetProperty("data");
                return (data.GetProperty("newKitchens").GetProperty("count").GetInt32(), data.GetProperty("blockKitchens").GetProperty("count").GetInt32(),
                    data.GetProperty("newKitchens").GetProperty("preCount").GetInt32(), data.GetProperty("newRiders").GetProperty("count").GetInt32());
            }
            var before = await Counts();
            NewKitchen();
            Db(c => RiderServiceTests.AddRider(c));
            var blocked = NewKitchen();
            // ExecuteUpdate writes the Blocked status straight to the database, so no entity needs
            // to be tracked.
            Db(c => c.Users.Where(u => u.Id == blocked.UserId).ExecuteUpdate(u => u.SetProperty(x => x.Status, UserStatus.Blocked)));

            var after = await Counts();

            // Two kitchens were added, but the blocked one is expected only among blocked
            // kitchens, so the new-kitchen count rises by one. The previous period's count must
            // not change.
            Assert.Equal(before.New + 1, after.New);
            Assert.Equal(before.Blocked + 1, after.Blocked);
            Assert.Equal(before.PreNew, after.PreNew);
            Assert.Equal(before.NewRiders + 1, after.NewRiders);

            // A rider reviewed today is charted for a chosen period (no GraphType)
            var rider = Db(c => RiderServiceTests.AddRider(c));
            // A Completed order for the rider is seeded together with a four-star review dated
            // now, both in one SaveChanges.
            Db(c => { var order = RiderServiceTests.AddOrder(c, TestData.AddKitchen(c), rider.Id, OrderStatus.Completed); c.RiderCustomerReviews.Add(new RiderCustomerReview { CustomerId = order.CustomerId, OrderId = order.Id, RiderId = rider.Id, Rating = Rating.Four, CreatedAt = DateTime.UtcNow }); return c.SaveChanges(); });
            // The range runs from yesterday to tomorrow, so today's review falls inside it, and
            // the report is requested without a GraphType.
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Get, $"/superadmin/reports/all?RiderId={rider.Id}&StartDate={DateTime.UtcNow.AddDays(-1):yyyy-MM-dd}&EndDate={DateTime.UtcNow.AddDays(1):yyyy-MM-dd}")));
        }

        [Fact]
        public async Task Mistakes_TheCodeChecksFor_AreAnsweredWithTheirStatus()
        {
            var admin = await AdminClient();
            var triangle = new[] { new { lat = 51.0, lng = -1.0 }, new { lat = 51.0, lng = 1.0 }, new { lat = 52.0, lng = 1.0 } };
            // A three-point zone with no distance bands is expected to answer 400.
            var zone = await Call(admin, HttpMethod.Post, "/superadmin/geofencing/add", new { name = TestData.Unique("zone"), coordinates = triangle, distance = Array.Empty<object>() });
            Assert.Equal(400, Status(zone));
            // A delivery charge whose start (5) is above its end (2) answers 409.
            Assert.Equal(409, Status(await Call(admin, HttpMethod.Post, "/superadmin/geofencing/delivery-charges", new { from = 5m, to = 2m, price = 1m })));

            var tax = TestData.Unique("tax");
            await Call(admin, HttpMethod.Post, "/superadmin/tax/add", new { name = tax, percentage = 5m });
            // The first add's result is not checked. Reusing its name answers 400 even with a
            // different percentage.
            Assert.Equal(400, Status(await Call(admin, HttpMethod.Post, "/superadmin/tax/add", new { name = tax, percentage = 6m })));

            var kitchen = NewKitchen();
            await Call(admin, HttpMethod.Post, "/superadmin/Refund/add", new { kitchenId = kitchen.Id, activeOrders = 1m, pendingOrder = 0m });
            var again = await Call(admin, HttpMethod.Post, "/superadmin/Refund/add", new { kitchenId = kitchen.Id, activeOrders = 2m, pendingOrder = 0m });
            // A second refund for the same kitchen is refused, which is seen through this message.
            Assert.Equal("Refund Already found!", again.GetProperty("message").GetString());
        }

        [Fact]
        public async Task Kitchens_ListedByStatus_ApprovedThenBlocked()
        {
            var admin = await AdminClient();
            var kitchen = NewKitchen();
            Db(c => c.Users.Where(u => u.Id == kitchen.UserId).ExecuteUpdate(u => u.SetProperty(x => x.Status, UserStatus.NotVerified)));
            // Filtering by NotVerified and searching for the kitchen's name puts the kitchen first
            // in responseData.
            var listed = await Call(admin, HttpMethod.Get, $"/superadmin/kitchen/all?status={UserStatus.NotVerified}&key=title&search={kitchen.Name}");
            Assert.Equal(kitchen.Id, listed.GetProperty("data").GetProperty("responseData")[0].GetProperty("id").GetGuid());

            // A refusal (accepted false) answers 409, while accepting answers 200 and leaves the
            // kitchen's user Active.
            Assert.Equal(409, Status(await Call(admin, HttpMethod.Put, $"/superadmin/kitchen/approve-kitchen?kitchenId={kitchen.Id}", new { accepted = false, reason = "no" })));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/kitchen/approve-kitchen?kitchenId={kitchen.Id}", new { accepted = true, reason = "fine" })));
            Assert.Equal(UserStatus.Active, Db(c => c.Users.Single(u => u.Id == kitchen.UserId).Status));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/kitchen/block-kitchen?kitchenId={kitchen.Id}", new { accepted = true, reason = "spam" })));
            // The projection stays an anonymous type inside the database query. The tuple is built
            // only after AsEnumerable, because C# expression trees cannot contain tuple literals.
            Assert.Equal(("spam", UserStatus.Blocked), Db(c => c.Kitchens.Where(k => k.Id == kitchen.Id).Select(k => new { k.BlockReason, k.User.Status }).AsEnumerable().Select(k => (k.BlockReason, k.Status)).Single()));
        }

        [Fact]
        public async Task Customers_ListedWithTheirUserRow_AndBlocked()
        {
            var admin = await AdminClient();
            var user = new User { Name = TestData.Unique("customer"), Email = TestData.Unique("customer") + "@test.local", RoleId = SolvonoInitialData.SolvonoRoles.Customer_Role_Key, Status = UserStatus.Pending, TimeZone = "UTC", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            // The customer row and its Pending user are inserted together, and the saved Customer
            // is returned for its Id.
            var customer = Db(c => { var added = new Customer { User = user, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow }; c.Customers.Add(added); c.SaveChanges(); return added; });

            var row = (await Call(admin, HttpMethod.Get, $"/superadmin/customer/all?status={UserStatus.Pending}&key=Email&search={user.Email}")).GetProperty("data").GetProperty("responseData")[0];
            // The row's id is the Customer's id, while its name comes from the user row.
            Assert.Equal((customer.Id, user.Name), (row.GetProperty("id").GetGuid(), row.GetProperty("name").GetString()));

            // An empty block reason answers 400. A non-empty reason blocks the customer's user.
            Assert.Equal(400, Status(await Call(admin, HttpMethod.Put, $"/superadmin/customer/block-customer?customerId={customer.Id}", new { blockReason = "" })));
            Assert.Equal(200, Status(await Call(admin, HttpMethod.Put, $"/superadmin/customer/block-customer?customerId={customer.Id}", new { blockReason = "spam" })));
            Assert.Equal(UserStatus.Blocked, Db(c => c.Users.Single(u => u.Id == user.Id).Status));
        }

        [Fact]
        public async Task AppUsers_AreKeptOutOfSuperAdminRoutes()
        {
            var kitchen = NewKitchen();
            Db(c => c.Users.Where(u => u.Id == kitchen.UserId).ExecuteUpdate(u => u.SetProperty(x => x.Is_EmailOtpVerified, true)));
            // The kitchen user's email is marked verified first, and its token is then used
            // against a super admin route.
            var client = await ClientFor(kitchen.UserId);

            // GetAsync is used directly because Call would fail the test on the expected 403.
            var response = await client.GetAsync("/superadmin/faq/all");

            Assert.Equal(System.Net.HttpStatusCode.Forbidden, response.StatusCode);
        }
    }
}
