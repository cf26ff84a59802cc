/*
 * Drives RiderController and RiderAdminController with real HTTP requests to the factory's test
 * server, each made as a rider or super admin whose JWT comes from the application's own
 * IJwtToken. Tests seed with AddRider and AddOrder, which RiderAndAdminViewsTests also uses, and
 * call endpoints through Send. Send reads the ResponseDto envelope's status and message from a
 * successful reply, and otherwise the HTTP code and raw text. Results are then read back through
 * the same scope's context. Payment tests also call StandIn directly to settle a payment intent
 * and to fund a connected account, so the application's later calls find those states.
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
using Xunit.Abstractions;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    // RiderController and RiderAdminController over HTTP, as the rider app and the admin panel call them
    [Collection(SolvonoCollection.Name)]
    public class RiderServiceTests(SolvonoFactory factory, ITestOutputHelper output)
    {
        /// <summary>
        /// Shared client for the payment service at a fixed local address. Tests use it outside the
        /// application to mark a payment intent paid and to top up a connected account.
        /// </summary>
        private static readonly HttpClient StandIn = new() { BaseAddress = new Uri("http://127.0.0.1:12111"), DefaultRequestHeaders = { { "Authorization", "Bearer sk_test_standin" } } };
        /// <summary>
        /// Resolves from the test's scope, so the token service and the context match those the
        /// test seeded through.
        /// </summary>
        private static T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

        /// <summary>
        /// Creates an active, email-verified rider with a UTC time zone, location 51.5,-0.12,
        /// IsAvailable set and an active wallet holding balance. Other test classes call it too and
        /// rely on these values.
        /// </summary>
        internal static Rider AddRider(ApplicationDbContext context, UserStatus status = UserStatus.Active, decimal balance = 0)
        {
            var user = new User
            {
                Name = TestData.Unique("rider"), FirstName = "Test", LastName = "Rider",
                Email = TestData.Unique("rider") + "@test.local",
                RoleId = SolvonoInitialData.SolvonoRoles.Rider_Role_Key,
                Status = status, Is_EmailOtpVerified = true, TimeZone = "UTC",
                CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow
            };
            // The user is saved through the Rider's navigation, so SaveChanges fills rider.UserId.
            var rider = new Rider { User = user, IsAvailable = true, LongitudeLatitude = "51.5,-0.12", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            context.Riders.Add(rider);
            // The wallet links through the same User object, so one SaveChanges gives it the new
            // user's id.
            context.Wallets.Add(new Wallet { User = user, Balance = balance, IsActive = true, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow });
            context.SaveChanges();
            return rider;
        }

        /// <summary>
        /// riderId may be null to make an unassigned order. Each order gets a new active customer
        /// with a delivery address of its own. GrandTotal 20 and DeliveryFee 3 are the values the
        /// admin earnings checks expect.
        /// </summary>
        internal static Order AddOrder(ApplicationDbContext context, Kitchen kitchen, Guid? riderId, OrderStatus status)
        {
            var customerUser = new User
            {
                Name = "customer", FirstName = "Test", LastName = "Customer",
                Email = TestData.Unique("customer") + "@test.local",
                RoleId = SolvonoInitialData.SolvonoRoles.Customer_Role_Key,
                Status = UserStatus.Active, TimeZone = "UTC",
                CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow
            };
            var customer = new Customer { User = customerUser };
            var order = new Order
            {
                Kitchen = kitchen,
                Customer = customer,
                CustomerAddress = new CustomerAddress { Customer = customer, Address = "1 Test Street", LongitudeLatitude = "51.51,-0.13", CreatedAt = DateTime.UtcNow },
                RiderId = riderId,
                InvoiceNo = TestData.Unique("INV"),
                Status = status,
                GrandTotal = 20,
                DeliveryFee = 3,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            context.Orders.Add(order);
            context.SaveChanges();
            return order;
        }

        /// <summary>
        /// The user is read untracked and passed to GenerateToken, so the request runs as that user
        /// with its stored role.
        /// </summary>
        private async Task<HttpClient> ClientFor(IServiceScope scope, Guid userId)
        {
            // FirstAsync throws when no user has this id, failing the test before any request is
            // sent.
            var user = await Get<ApplicationDbContext>(scope).Users.AsNoTracking().FirstAsync(u => u.Id == userId);
            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await Get<IJwtToken>(scope).GenerateToken(user));
            return client;
        }

        /// <summary>
        /// Builds a multipart form from name and value pairs.
        /// </summary>
        private static MultipartFormDataContent Form(params (string name, string value)[] fields)
        {
            var form = new MultipartFormDataContent();
            foreach (var (name, value) in fields)
            {
                // A value starting with "file:" becomes a small image/png file part. For example,
                // ("Image", "file:me.png") sends a file called me.png under the field Image, and
                // other values become text fields.
                if (value.StartsWith("file:"))
                {
                    var file = new ByteArrayContent("test image"u8.ToArray());
                    file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                    // The range [5..] drops the five characters of "file:", which leaves the file
                    // name.
                    form.Add(file, name, value[5..]);
                }
                else form.Add(new StringContent(value), name);
            }
            return form;
        }

        // Status and Message of a ResponseDto answer (the whole body when it is not one)
        private async Task<(int status, string message, JsonElement body)> Send(HttpClient client, HttpMethod method, string url, HttpContent content = null)
        {
            var answer = await client.SendAsync(new HttpRequestMessage(method, url) { Content = content });
            var text = await answer.Content.ReadAsStringAsync();
            // The logged reply is cut to its first 400 characters.
            output.WriteLine($"{method} {url} -> HTTP {(int)answer.StatusCode} {text[..Math.Min(text.Length, 400)]}");
            // A failed HTTP reply or an empty body returns the HTTP code with the raw text as the
            // message and a default body.
            if (!answer.IsSuccessStatusCode || string.IsNullOrEmpty(text)) return ((int)answer.StatusCode, text, default);
            // Clone gives an element that no longer depends on the JsonDocument it was parsed
            // from.
            var body = JsonDocument.Parse(text).RootElement.Clone();
            // Only a JSON object with a numeric status counts as an envelope. Any other successful
            // reply, such as an array, is treated as status 200 with no message.
            return body.ValueKind == JsonValueKind.Object && body.TryGetProperty("status", out var s) && s.ValueKind == JsonValueKind.Number
                ? (s.GetInt32(), body.TryGetProperty("message", out var m) ? m.ToString() : null, body)
                : (200, null, body);
        }

        /// <summary>
        /// The scope is returned undisposed. Callers own it and dispose it with a using
        /// declaration.
        /// </summary>
        private static async Task<(IServiceScope scope, ApplicationDbContext context)> Scope(SolvonoFactory factory)
        {
            var scope = factory.Services.CreateScope();
            return (scope, Get<ApplicationDbContext>(scope));
        }

        /// <summary>
        /// The message is compared only when one is given, since some calls check just the status.
        /// </summary>
        private static void Ok((int status, string message, JsonElement body) answer, string message = null)
        {
            Assert.Equal(200, answer.status);
            if (message != null) Assert.Equal(message, answer.message);
        }

        [Fact]
        public async Task RiderProfile_PersonalInfo_Addresses_OnlineStatus_Graph_AndDashboardCounts_Answer()
        {
            var (scope, context) = await Scope(factory);
            // Disposes the scope, and with it the context, when the test ends.
            using var _ = scope;
            var rider = AddRider(context);
            var c = await ClientFor(scope, rider.UserId);

            var me = await Send(c, HttpMethod.Get, "rider/me");
            Ok(me, "Rider refreshed");
            // The returned rider data carries the seeded rider's Id.
            Assert.Equal(rider.Id, me.body.GetProperty("data").GetProperty("Id").GetGuid());
            // The Image value is sent as a file part by Form.
            Ok(await Send(c, HttpMethod.Put, "rider", Form(("Name", "Test Rider"), ("PhoneNumber", "+15550001"), ("Biography", "bio"), ("Image", "file:me.png"))), "Rider updated successfully");
            Ok(await Send(c, HttpMethod.Put, "rider/personal-info", Form(("FirstName", "Test"), ("LastName", "Rider"), ("Biography", "bio2"))), "Rider Personal Info updated successfully");
            // Addresses take a JSON body, unlike the multipart forms used for the profile updates.
            Ok(await Send(c, HttpMethod.Put, "rider/addresses", JsonContent.Create(new { Address = "2 Rider Road", LongitudeLatitude = "51.52,-0.11", PostCode = "N1" })), "Rider address updated successfully");
            // The online status is passed in the query string, with no body.
            Ok(await Send(c, HttpMethod.Put, "rider/online-status?Status=true"), "Status updated successfully");
            Ok(await Send(c, HttpMethod.Get, "rider/graph?timePeriodFilter=Week"));
            // The route and message are spelled "dasboard" as the application answers them.
            Ok(await Send(c, HttpMethod.Get, "rider/dasboard-counts"), "Dasboard counts refreshed");

            // A location that is not numeric is refused with 400 and must leave the saved location
            // as it was, which the next assertion checks.
            var bad = await Send(c, HttpMethod.Put, "rider", Form(("LongitudeLatitude", "north,west")));
            Assert.Equal(400, bad.status);
            // Read untracked so the values come from the database rather than the rider entity
            // this context already holds.
            var saved = await context.Riders.AsNoTracking().Include(r => r.User).FirstAsync(r => r.Id == rider.Id);
            // Biography is bio2 from the later personal-info call, not bio from the first profile
            // update.
            Assert.Equal(("2 Rider Road", "51.52,-0.11", "bio2"), (saved.Address, saved.LongitudeLatitude, saved.Biography));
        }

        [Fact]
        public async Task RiderDocuments_AreAdded_Listed_Updated_AndDeleted_AndAnUnknownOneIsNotFound()
        {
            var (scope, context) = await Scope(factory);
            using var _ = scope;
            var rider = AddRider(context);
            var c = await ClientFor(scope, rider.UserId);

            // The title and an image file are sent as a multipart form.
            Ok(await Send(c, HttpMethod.Post, "rider/document", Form(("Title", "Licence"), ("Image", "file:licence.png"))), "Document added successfully.");
            var list = await Send(c, HttpMethod.Get, "rider/document");
            Ok(list, "Documents found");
            // The first listed document is the one just added, since this rider has no other.
            var listed = list.body.GetProperty("data").GetProperty("responseData")[0];
            Assert.Equal("Licence", listed.GetProperty("title").GetString());
            Assert.Contains("licence.png", listed.GetProperty("image").GetString());
            // An update with a food handlers permit and a new image adds a second document row for
            // the rider.
            Ok(await Send(c, HttpMethod.Put, "rider/document-update", Form(("FoodHandlersPermit", "FHP-1"), ("New_Images", "file:permit.png"))), "Rider Documents updated successfully");
            Assert.Equal(2, await context.RiderDocuments.CountAsync(d => d.RiderId == rider.Id));

            // The id taken from the listing is used to delete that document.
            var id = listed.GetProperty("id").GetGuid();
            Ok(await Send(c, HttpMethod.Delete, $"rider/document?DocumentId={id}"));
            Assert.False(await context.RiderDocuments.AnyAsync(d => d.Id == id));
            // An unknown id gives 404 with a fixed message instead of an empty success.
            var unknown = await Send(c, HttpMethod.Delete, $"rider/document?DocumentId={Guid.NewGuid()}");
            Assert.Equal((404, "Document not found!"), (unknown.status, unknown.message));
        }

        [Fact]
        public async Task RiderOrders_AreListed_Accepted_TakenOutForDelivery_Completed_AndCancelled()
        {
            var (scope, context) = await Scope(factory);
            using var _ = scope;
            var kitchen = TestData.AddKitchen(context);
            // The kitchen gets an active wallet before any of its orders is completed.
            context.Wallets.Add(new Wallet { UserId = kitchen.UserId, IsActive = true, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow });
            context.SaveChanges();
            var rider = AddRider(context);
            // An unassigned ReadyForPickup order for the rider to accept, plus an Accepted order
            // already assigned to the rider, for cancellation.
            var ready = AddOrder(context, kitchen, null, OrderStatus.ReadyForPickup);
            var toCancel = AddOrder(context, kitchen, rider.Id, OrderStatus.Accepted);
            var c = await ClientFor(scope, rider.UserId);
            var today = DateTime.UtcNow.ToString("yyyy-MM-dd");

            // Today's date range as StartDate and EndDate. The total of 1 is out of the two orders
            // seeded today.
            var orders = await Send(c, HttpMethod.Get, $"rider/orders?StartDate={today}&EndDate={today}");
            Ok(orders, "Orders found");
            Assert.Equal(1, orders.body.GetProperty("data").GetProperty("totalCount").GetInt32());
            // These steps must run in this order: accept, then out for delivery, then completion,
            // since each step needs the state the one before left.
            Ok(await Send(c, HttpMethod.Post, $"rider/accept-order?OrderId={ready.Id}"), "Order accepted sucessfully");
            Ok(await Send(c, HttpMethod.Post, $"rider/out-for-delivery?OrderId={ready.Id}"), "Order out for delivery sucessfully");
            Ok(await Send(c, HttpMethod.Get, $"rider/current-order?OrderId={ready.Id}"), "Current order");
            Ok(await Send(c, HttpMethod.Get, "rider/active-orders"));
            // Completion takes the order id and a delivery photo as a multipart form.
            Ok(await Send(c, HttpMethod.Post, "rider/order-complete", Form(("OrderId", ready.Id.ToString()), ("DeliveredImage", "file:door.png"))));
            Ok(await Send(c, HttpMethod.Put, $"rider/order-cancel?OrderId={toCancel.Id}"), "Order cancelled successfully.");
            // The accept-order1 route with an id that matches no order answers 400 with "Order not
            // found!".
            var unknown = await Send(c, HttpMethod.Post, $"rider/accept-order1?OrderId={Guid.NewGuid()}");
            Assert.Equal((400, "Order not found!"), (unknown.status, unknown.message));

            var done = await context.Orders.AsNoTracking().FirstAsync(o => o.Id == ready.Id);
            // Accepting assigned the order to this rider, and completing set its status to
            // Completed.
            Assert.Equal((OrderStatus.Completed, rider.Id), (done.Status, done.RiderId));
            // Going out for delivery and completing each stamp their own time.
            Assert.NotNull(done.OutForDeiveryTime);
            Assert.NotNull(done.OrderCompletionTime);
            Assert.False(string.IsNullOrEmpty(done.DeliveredImage));
            // the completion's notices for the kitchen, the customer and the rider, and the cancellation's, are kept
            Assert.Equal((1, 1, 1), (await context.AppKitchenNotifications.CountAsync(n => n.OrderId == ready.Id && n.Details.StartsWith("Order completed by rider")),
                await context.AppCustomerNotifications.CountAsync(n => n.OrderId == ready.Id && n.Details == "Order delivered with our rider!"), await context.AppRiderNotifications.CountAsync(n => n.OrderId == ready.Id && n.Details.StartsWith("You have completed order"))));
            // The cancelled order leaves notices for both the kitchen and the customer.
            Assert.True(await context.AppKitchenNotifications.AnyAsync(n => n.OrderId == toCancel.Id) && await context.AppCustomerNotifications.AnyAsync(n => n.OrderId == toCancel.Id));
        }

        [Fact]
        public async Task RiderWallet_StripeAccount_TopUp_Withdraw_Payout_AndHistory_Answer()
        {
            var (scope, context) = await Scope(factory);
            using var _ = scope;
            var rider = AddRider(context, balance: 50);
            var c = await ClientFor(scope, rider.UserId);
            var today = DateTime.UtcNow.ToString("yyyy-MM-dd");

            // Stores the connected account id for the rider, which withdrawals need.
            Ok(await Send(c, HttpMethod.Post, "rider/stripe-account?StripeAccountId=acct_test1"), "Account added successfully");
            var topUp = await Send(c, HttpMethod.Post, "rider/top-up?Amount=20");
            // Starting a top-up only begins the payment, and its data carries the intent's client
            // secret.
            Ok(topUp, "Top up initiated successfully.");
            // The part of the client secret before "_secret_" is the intent id; for example,
            // "abc_secret_def" gives "abc".
            var intent = topUp.body.GetProperty("data").GetProperty("paymentIntent").GetString().Split("_secret_")[0];
            (await StandIn.PostAsync($"/_standin/stripe/payment_intents/{intent}/pay", null)).EnsureSuccessStatusCode();
            // the account holder's bank funds the rider's Stripe account, from which the withdrawal pays out
            var account = await context.StripeAccounts.Where(s => s.UserId == rider.UserId).Select(s => s.StripeAccountId).FirstAsync();
            (await StandIn.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/v1/topups") { Headers = { { "Stripe-Account", account } }, Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["amount"] = "1000", ["currency"] = "usd" }) })).EnsureSuccessStatusCode();
            // a payout starts pending, and only a paid one is taken from the wallet
            var withdraw = await Send(c, HttpMethod.Post, "rider/withdraw?Amount=5");
            // The withdrawal is answered with 400 and a fixed message while its payout is not yet
            // paid.
            Assert.Equal((400, "Payout failed. Please try again."), (withdraw.status, withdraw.message));
            // The payOut-wallet route takes the amount and the user id in a JSON body.
            Ok(await Send(c, HttpMethod.Post, "rider/payOut-wallet", JsonContent.Create(new { Amount = 5, UserId = rider.UserId })), "Withdrawn payout successfully.");
            // The history is read for today's date range.
            Ok(await Send(c, HttpMethod.Get, $"rider/wallet-history?StartDate={today}&EndDate={today}"), "Wallet history found.");
        }

        [Fact]
        public async Task RiderReviews_ToAndOfCustomers_AndNotifications_Answer()
        {
            var (scope, context) = await Scope(factory);
            using var _ = scope;
            var kitchen = TestData.AddKitchen(context);
            var rider = AddRider(context);
            // Two completed orders, so each of the two review routes has its own order.
            var first = AddOrder(context, kitchen, rider.Id, OrderStatus.Completed);
            var second = AddOrder(context, kitchen, rider.Id, OrderStatus.Completed);
            var c = await ClientFor(scope, rider.UserId);
            var today = DateTime.UtcNow.ToString("yyyy-MM-dd");

            // Reviews the first order's customer through add-review-to-customer.
            Ok(await Send(c, HttpMethod.Post, "rider/add-review-to-customer", JsonContent.Create(new { first.CustomerId, OrderId = first.Id })), "Review given successfully.");
            Ok(await Send(c, HttpMethod.Post, "rider/add-customer-review", JsonContent.Create(new { second.CustomerId, OrderId = second.Id })));
            // The first order was reviewed through the other route, yet add-customer-review
            // refuses it, so both routes check the same existing reviews.
            var again = await Send(c, HttpMethod.Post, "rider/add-customer-review", JsonContent.Create(new { first.CustomerId, OrderId = first.Id }));
            Assert.Equal((400, "Review already added!"), (again.status, again.message));
            // The route is spelled "notificatons" as the application answers it.
            Ok(await Send(c, HttpMethod.Get, $"rider/notificatons?StartDate={today}&EndDate={today}"));
        }

        [Fact]
        public async Task AdminRiderJobs_List_Pending_Details_Status_Approve_Verify_Block_Columns_AndDelete_Answer()
        {
            var (scope, context) = await Scope(factory);
            using var _ = scope;
            var rider = AddRider(context);
            var pending = AddRider(context, UserStatus.Pending);
            // Uses the seeded user that holds the super admin role, so the admin routes accept the
            // token.
            var admin = await context.Users.AsNoTracking().FirstAsync(u => u.RoleId == SolvonoInitialData.SolvonoRoles.SuperAdmin_Role_Key);
            var a = await ClientFor(scope, admin.Id);

            // Empty key, search and sorting list riders without a filter.
            Ok(await Send(a, HttpMethod.Get, "superadmin/rider/all?status=Active&key=&search=&sorting="), "Riders fetched successfully");
            Ok(await Send(a, HttpMethod.Get, "superadmin/rider/pending"), "Total Pending Riders found.");
            Ok(await Send(a, HttpMethod.Get, $"superadmin/rider/get-rider?riderId={rider.Id}"));
            Ok(await Send(a, HttpMethod.Put, $"superadmin/rider/update-status?riderId={rider.Id}&status=Active"), "Rider status updated sucessfully");
            // The pending rider is approved and then verified through a second route with its own
            // reason.
            Ok(await Send(a, HttpMethod.Put, $"superadmin/rider/approve-rider?riderId={pending.Id}", JsonContent.Create(new { Accepted = true, Reason = "papers fine" })), "Rider approved successfully");
            Ok(await Send(a, HttpMethod.Put, $"superadmin/rider/Verified-Rider?RiderId={pending.Id}", JsonContent.Create(new { Accepted = true, Reason = "checked" })), "Rider Verified successfully");
            // Blocking takes Accepted and Reason in a JSON body, like approval.
            Ok(await Send(a, HttpMethod.Put, $"superadmin/rider/block-rider?riderId={rider.Id}", JsonContent.Create(new { Accepted = true, Reason = "late" })), "Rider status updated sucessfully");
            Ok(await Send(a, HttpMethod.Put, "superadmin/rider/Update-columns", JsonContent.Create(new { Name = true, Email = true })), "Rider Column updated sucessfully");
            Ok(await Send(a, HttpMethod.Get, "superadmin/rider/get-columns"), "Rider Column retrieved successfully.");
            // The rider's id is passed in a parameter named kitchenId.
            Ok(await Send(a, HttpMethod.Delete, $"superadmin/rider/rider?kitchenId={rider.Id}"), "Rider deleted successfully.");
            // An unknown rider id answers 404 from the details route.
            var unknown = await Send(a, HttpMethod.Get, $"superadmin/rider/get-rider?riderId={Guid.NewGuid()}");
            Assert.Equal(404, unknown.status);
        }

        [Fact]
        public async Task AcceptOrder_TakesOnlyReadyUnassignedOrders_AndOnlyTheAssignedRiderTakesItOutForDelivery()
        {
            var (scope, context) = await Scope(factory);
            using var _ = scope;
            var kitchen = TestData.AddKitchen(context);
            var rider = AddRider(context);
            var other = AddRider(context);
            // Not yet ready, so it cannot be accepted.
            var preparing = AddOrder(context, kitchen, null, OrderStatus.Preparing);
            // Ready, but already assigned to another rider.
            var taken = AddOrder(context, kitchen, other.Id, OrderStatus.ReadyForPickup);
            var c = await ClientFor(scope, rider.UserId);

            // Each refusal is checked by its own exact message.
            var notReady = await Send(c, HttpMethod.Post, $"rider/accept-order?OrderId={preparing.Id}");
            var takenByOther = await Send(c, HttpMethod.Post, $"rider/accept-order?OrderId={taken.Id}");
            // Taking another rider's order out for delivery is refused, even though the order is
            // ready.
            var notMine = await Send(c, HttpMethod.Post, $"rider/out-for-delivery?OrderId={taken.Id}");

            Assert.Equal((400, "Order status is not ready for pickup!"), (notReady.status, notReady.message));
            Assert.Equal((400, "Order is already assigned to a rider!"), (takenByOther.status, takenByOther.message));
            Assert.Equal((400, "Order is not assigned to you!"), (notMine.status, notMine.message));
            // The refused calls leave the other rider's order ReadyForPickup and the preparing
            // order unassigned.
            Assert.Equal(OrderStatus.ReadyForPickup, (await context.Orders.AsNoTracking().FirstAsync(o => o.Id == taken.Id)).Status);
            Assert.Null((await context.Orders.AsNoTracking().FirstAsync(o => o.Id == preparing.Id)).RiderId);
        }

        [Fact]
        public async Task Wallet_TopUpLeavesTheBalanceUntilPaid_AndWithdrawalNeedsTheBalanceAndAStripeAccount()
        {
            var (scope, context) = await Scope(factory);
            using var _ = scope;
            var rider = AddRider(context, balance: 10);
            var c = await ClientFor(scope, rider.UserId);

            // The top-up only records an unpaid TopUp transaction, so the wallet balance stays 10.
            Ok(await Send(c, HttpMethod.Post, "rider/top-up?Amount=20"));
            // 11 is over the balance of 10. This rider has no Stripe account either, and the
            // answer is still the balance error, so the balance is checked before the account.
            var tooMuch = await Send(c, HttpMethod.Post, "rider/withdraw?Amount=11");
            // 5 is within the balance, so the missing Stripe account is what refuses it.
            var noAccount = await Send(c, HttpMethod.Post, "rider/withdraw?Amount=5");

            // Single also checks that the top-up wrote exactly one transaction for this user.
            var transaction = await context.PaymentTransactions.AsNoTracking().SingleAsync(t => t.UserId == rider.UserId);
            Assert.Equal((20m, false, TransactionType.TopUp), (transaction.Amount, transaction.IsPaid, transaction.PaymentType));
            Assert.Equal((400, "Insufficient wallet balance!"), (tooMuch.status, tooMuch.message));
            Assert.Equal((400, "No Stripe account found for the rider!"), (noAccount.status, noAccount.message));
            // Neither refused withdrawal changed the balance.
            Assert.Equal(10m, (await context.Wallets.AsNoTracking().FirstAsync(w => w.UserId == rider.UserId)).Balance);
        }

        [Fact]
        public async Task Admin_ApprovalVerifiesWithItsReason_RejectionNeedsAPendingRiderAndDeletesIt_AndBlockingRecordsWhoAndWhy()
        {
            var (scope, context) = await Scope(factory);
            using var _ = scope;
            // Two pending riders, one to approve and one to reject, plus an active one for the
            // checks that need a rider that is not pending.
            var approved = AddRider(context, UserStatus.Pending);
            var rejected = AddRider(context, UserStatus.Pending);
            var active = AddRider(context);
            var admin = await context.Users.AsNoTracking().FirstAsync(u => u.RoleId == SolvonoInitialData.SolvonoRoles.SuperAdmin_Role_Key);
            var a = await ClientFor(scope, admin.Id);

            Ok(await Send(a, HttpMethod.Put, $"superadmin/rider/approve-rider?riderId={approved.Id}", JsonContent.Create(new { Accepted = true, Reason = "papers fine" })));
            // Rejecting (Accepted false) a rider who is not pending answers 409 and changes
            // nothing.
            var notPending = await Send(a, HttpMethod.Put, $"superadmin/rider/approve-rider?riderId={active.Id}", JsonContent.Create(new { Accepted = false, Reason = "no" }));
            // Rejecting a pending rider deletes it, and the user row goes with it, as checked
            // below.
            Ok(await Send(a, HttpMethod.Put, $"superadmin/rider/approve-rider?riderId={rejected.Id}", JsonContent.Create(new { Accepted = false, Reason = "no papers" })), "Rider rejected and deleted sucessfully");
            Ok(await Send(a, HttpMethod.Put, $"superadmin/rider/block-rider?riderId={active.Id}", JsonContent.Create(new { Accepted = true, Reason = "late" })));

            // Read untracked so the statuses and reasons come from the database.
            var riders = await context.Riders.AsNoTracking().Include(r => r.User).Where(r => r.Id == approved.Id || r.Id == active.Id).ToListAsync();
            var approvedNow = riders.Single(r => r.Id == approved.Id);
            var blockedNow = riders.Single(r => r.Id == active.Id);
            // Approval sets the user's status to Verified, not Active, and keeps the given reason
            // as ApprovalReason.
            Assert.Equal((UserStatus.Verified, "papers fine"), (approvedNow.User.Status, approvedNow.ApprovalReason));
            Assert.Equal((409, "Cannot reject! Rider is not in pending state!"), (notPending.status, notPending.message));
            Assert.False(await context.Users.AnyAsync(u => u.Id == rejected.UserId));
            // Blocking sets the status to Blocked, stores the reason, and records the calling
            // admin's user id as BlockById.
            Assert.Equal((UserStatus.Blocked, "late", admin.Id), (blockedNow.User.Status, blockedNow.BlockReason, blockedNow.BlockById));
        }
    }
}
