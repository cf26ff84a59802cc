/*
 * Integration tests that drive the app's public catalogue, wallet, order-details, push and Stripe
 * webhook endpoints through HTTP clients made by the shared test factory. Each test seeds rows
 * through a scoped ApplicationDbContext with Db, calls an endpoint, and reads the reply through
 * Answer, which requires HTTP 200 and parses the JSON body. Refusals such as 400 are therefore
 * checked in the body's own status field, not in the HTTP status. Webhook tests create a payment
 * intent through IStripeService and pay it through StandIn, whose reply body is the event JSON,
 * then post that body signed in the Stripe-Signature format. Assertions re-read rows with
 * AsNoTracking, so they see what the app committed.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FirebaseAdmin.Messaging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Business.Concrete;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.Shared.Constants;
using Xunit.Abstractions;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    // Public catalogue, order details, push send and the Stripe webhook over HTTP, as a client calls them
    [Collection(SolvonoCollection.Name)]
    public class PublicJobsTests(SolvonoFactory factory, ITestOutputHelper output)
    {
        /// <summary>
        /// One static client is shared by every test and aimed at a separate HTTP service exposing
        /// /_standin routes, used here to read texted messages and to pay intents; every request it
        /// sends carries a bearer Authorization header.
        /// </summary>
        private static readonly HttpClient StandIn = new() { BaseAddress = new Uri("http://127.0.0.1:12111"), DefaultRequestHeaders = { { "Authorization", "Bearer sk_test_standin" } } };

        /// <summary>
        /// Each call opens a fresh DI scope and gets its own context, runs work synchronously
        /// inside it, then disposes the scope, so returned entities are detached from any live
        /// context. Nothing is saved automatically: work must call SaveChanges itself.
        /// </summary>
        private async Task<T> Db<T>(Func<ApplicationDbContext, T> work)
        {
            using var scope = factory.Services.CreateScope();
            var result = work(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
            return await Task.FromResult(result);
        }

        // Status and Message of the answer, written out to the test output
        private async Task<JsonElement> Answer(HttpResponseMessage http, string input)
        {
            var body = await http.Content.ReadAsStringAsync();
            // The body is cut to at most 300 characters for the log; Math.Min keeps the range
            // valid for short bodies, so a 120-character body prints whole and a 1000-character
            // one prints its first 300.
            output.WriteLine($"{http.RequestMessage!.Method} {http.RequestMessage.RequestUri!.PathAndQuery} {input} -> {(int)http.StatusCode} {body[..Math.Min(body.Length, 300)]}");
            // Refusals in these tests still come back as HTTP 200 with a status of 400 in the
            // body, so this check passes for them and callers inspect the status property.
            Assert.Equal(HttpStatusCode.OK, http.StatusCode);
            return JsonDocument.Parse(body).RootElement;
        }

        /// <summary>
        /// Name and email come from separate Unique calls; the user is Active and already
        /// email-verified.
        /// </summary>
        private static User NewUser(Guid role, string prefix) => new()
        {
            Name = TestData.Unique(prefix), Email = TestData.Unique(prefix) + "@test.local", RoleId = role, Status = UserStatus.Active,
            Is_EmailOtpVerified = true, TimeZone = "UTC", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow
        };

        private (Customer customer, Order order) AddOrder(ApplicationDbContext context, Kitchen kitchen)
        {
            var customer = new Customer { User = NewUser(SolvonoInitialData.SolvonoRoles.Customer_Role_Key, "customer"), CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            // Kitchens.Find returns an entity tracked by this context, so the order points at a
            // tracked kitchen rather than a detached copy.
            var order = new Order { Kitchen = context.Kitchens.Find(kitchen.Id), Customer = customer, InvoiceNo = TestData.Unique("INV"), Status = OrderStatus.Pending, GrandTotal = 12.34m, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            // Orders are made with their payment transaction (the webhook later finds it by order and intent)
            order.PaymentTransaction = new PaymentTransaction { User = customer.User, Amount = order.GrandTotal, PaymentType = TransactionType.Order, TransactionDate = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            // Adding the order inserts its whole graph: customer, the customer's user and the
            // payment transaction, all saved in one SaveChanges.
            context.Orders.Add(order);
            context.SaveChanges();
            return (customer, order);
        }

        /// <summary>
        /// Builds a Stripe-Signature value: t is the current Unix time in seconds, and v1 is the
        /// lowercase hex HMAC-SHA256 of "timestamp.payload" keyed with the secret. A different
        /// secret gives a different v1, which is how the wrong-signature test is made.
        /// </summary>
        private static string Sign(string json, string secret)
        {
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret));
            var signature = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes($"{timestamp}.{json}"))).ToLowerInvariant();
            return $"t={timestamp},v1={signature}";
        }

        /// <summary>
        /// The exact string that was signed is posted unchanged; re-serializing it would alter the
        /// bytes and break the signature. The default secret is the one the app accepts, as the 200
        /// answers in the webhook tests show.
        /// </summary>
        private async Task<HttpResponseMessage> PostWebhook(string json, string secret = "whsec_standin")
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/webhook") { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            request.Headers.Add("Stripe-Signature", Sign(json, secret));
            return await factory.CreateClient().SendAsync(request);
        }

        #region Catalogue

        [Fact]
        public async Task FindFoods_FindsAFoodByItsName()
        {
            var name = TestData.Unique("lasagne");
            // The kitchen and the food are created in the same context and call.
            await Db(c => TestData.AddFood(c, TestData.AddKitchen(c), name, 9.5m));

            // Paging sits under filter while Keyword sits at the top level. The first result is
            // expected to be this food, which relies on the name being unique.
            var answer = await Answer(await factory.CreateClient().PostAsJsonAsync("/public/find-foods", new { filter = new { PageNumber = 1, PageSize = 10 }, Keyword = name }), $"Keyword={name}");

            Assert.Equal("Data found", answer.GetProperty("message").GetString());
            Assert.Equal(name, answer.GetProperty("data").GetProperty("responseData")[0].GetProperty("name").GetString());
        }

        // The public list takes no distance: it is the approved (Active) users' kitchens that are open now (by their timings)
        [Fact]
        public async Task Kitchens_AreThoseOfApprovedUsersOpenNow_AndBadCoordinatesAreRefused()
        {
            // Three kitchens differ in one way each: open has timings and an active user, closed
            // has no timings, and unverified has timings but a pending user.
            var (open, closed, unverified) = await Db(c =>
            {
                var open = TestData.AddKitchen(c); var closed = TestData.AddKitchen(c); var unverified = TestData.AddKitchen(c);
                // Include loads the User navigation so its status can be changed and saved with
                // the timings.
                c.Kitchens.Include(k => k.User).Where(k => k.Id == unverified.Id).ToList().ForEach(k => k.User.Status = UserStatus.Pending);
                // Timings cover every weekday from midnight to 23:59:59, so these kitchens count
                // as open at almost any time the test runs.
                foreach (var kitchen in new[] { open, unverified })
                    c.KitchenTimings.AddRange(Enum.GetValues<DayOfWeek>().Select(d => new KitchenTiming { KitchenId = kitchen.Id, DayOfWeek = d, OpeningTime = TimeSpan.Zero, ClosingTime = new TimeSpan(23, 59, 59), Status = true }));
                c.SaveChanges();
                return (open, closed, unverified);
            });
            var client = factory.CreateClient();

            // PageSize 1000 keeps the seeded kitchens on one page among rows left by other tests
            // in the shared collection.
            var answer = await Answer(await client.GetAsync("/public/kitchens?LongitudeLatitude=51.5,-0.12&PageNumber=1&PageSize=1000"), "");
            var ids = answer.GetProperty("data").GetProperty("responseData").EnumerateArray().Select(k => k.GetProperty("id").GetGuid()).ToList();
            Assert.Contains(open.Id, ids);
            Assert.DoesNotContain(closed.Id, ids);
            Assert.DoesNotContain(unverified.Id, ids);

            // A non-numeric coordinate is refused in the body's status field.
            var refused = await Answer(await client.GetAsync("/public/kitchens?LongitudeLatitude=north&PageNumber=1&PageSize=10"), "");
            Assert.Equal(400, refused.GetProperty("status").GetInt32());
        }

        [Fact]
        public async Task KitchenDetails_AnswersForTheKitchen()
        {
            var kitchen = await Db(c => TestData.AddKitchen(c));

            var answer = await Answer(await factory.CreateClient().GetAsync($"/public/kitchen-details?KitchenId={kitchen.Id}"), "");

            Assert.Equal(200, answer.GetProperty("status").GetInt32());
            Assert.Equal(kitchen.Name, answer.GetProperty("data").GetProperty("name").GetString());
        }

        [Fact]
        public async Task Categories_ListsACategoryMadeForAKitchen()
        {
            var food = await Db(c => TestData.AddFood(c, TestData.AddKitchen(c), TestData.Unique("soup"), 4));
            // The category name is read in a second call, by the CategoryId that AddFood gave the
            // food.
            var category = await Db(c => c.Categories.Find(food.CategoryId)!.Name);

            var answer = await Answer(await factory.CreateClient().GetAsync("/public/categories?PageNumber=1&PageSize=1000"), "");

            Assert.Contains(answer.GetProperty("data").GetProperty("responseData").EnumerateArray(), c => c.GetProperty("name").GetString() == category);
        }

        [Fact]
        public async Task Faqs_ListsAQuestion()
        {
            var question = TestData.Unique("question");
            // The FAQ belongs to the seeded super admin; the lambda returns the SaveChanges count
            // because Db needs a result.
            await Db(c => { c.Faqs.Add(new FAQ { Question = question, Answer = "yes", CreatedAt = DateTime.UtcNow, UserId = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key }); return c.SaveChanges(); });

            var answer = await Answer(await factory.CreateClient().GetAsync("/public/faqs?PageNumber=1&PageSize=1000"), "");

            Assert.Contains(answer.GetProperty("data").GetProperty("responseData").EnumerateArray(), f => f.GetProperty("question").GetString() == question);
        }

        [Fact]
        public async Task Banners_ListsAllButDeleted_AndTheDashboardOnlyActiveOnesRunningNow()
        {
            var running = TestData.Unique("running"); var ended = TestData.Unique("ended"); var deleted = TestData.Unique("deleted");
            await Db(c =>
            {
                // Every banner started two days ago; endDays sets its end relative to now, so 2 is
                // still running and -1 ended yesterday.
                Banner Banner(string title, Status status, int endDays) => new() { Title = title, Description = "d", Status = status, StartDate = DateTime.UtcNow.AddDays(-2), EndDate = DateTime.UtcNow.AddDays(endDays), UserId = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                c.Banners.AddRange(Banner(running, Status.Active, 2), Banner(ended, Status.Active, -1), Banner(deleted, Status.Deleted, 2));
                return c.SaveChanges();
            });
            var client = factory.CreateClient();

            // The paged public list is expected to include ended banners but not deleted ones.
            var all = (await Answer(await client.GetAsync("/public/banners?PageNumber=1&PageSize=1000"), "")).GetProperty("data").GetProperty("responseData").EnumerateArray().Select(b => b.GetProperty("title").GetString()).ToList();
            // The dashboard reply has its data as a plain array with no paging.
            var dashboard = (await Answer(await client.GetAsync("/public/dashboard-banners"), "")).GetProperty("data").EnumerateArray().Select(b => b.GetProperty("title").GetString()).ToList();

            Assert.Contains(running, all); Assert.Contains(ended, all); Assert.DoesNotContain(deleted, all);
            Assert.Contains(running, dashboard); Assert.DoesNotContain(ended, dashboard); Assert.DoesNotContain(deleted, dashboard);
        }

        [Fact]
        public async Task Terms_AreTheSeededOnes()
        {
            var answer = await Answer(await factory.CreateClient().GetAsync("/public/terms-conditions"), "");

            // The reply must match the seeded terms text exactly.
            Assert.Equal(SolvonoInitialData.SolvonoApp.TermsConditions, answer.GetProperty("data").GetString());
        }

        [Fact]
        public async Task UserImage_IsFoundForAUser_AndAnUnknownUserIsSaidSo()
        {
            var kitchen = await Db(c => TestData.AddKitchen(c));
            var client = factory.CreateClient();

            // The kitchen's UserId names a user that exists; a random Guid names none, which the
            // body status reports as something other than 200.
            var answer = await Answer(await client.GetAsync($"/public/get-image-by-userid?userid={kitchen.UserId}"), "");
            var unknown = await Answer(await client.GetAsync($"/public/get-image-by-userid?userid={Guid.NewGuid()}"), "");

            Assert.Equal(200, answer.GetProperty("status").GetInt32());
            Assert.NotEqual(200, unknown.GetProperty("status").GetInt32());
        }

        [Fact]
        public async Task TrackOrder_GivesTheOrdersStatusByInvoiceNo()
        {
            var order = await Db(c => AddOrder(c, TestData.AddKitchen(c)).order);

            // The OrderId parameter carries the invoice number, while the reply's orderId is the
            // order's Guid.
            var answer = await Answer(await factory.CreateClient().GetAsync($"/public/track-order?OrderId={order.InvoiceNo}"), "");

            Assert.Equal(200, answer.GetProperty("status").GetInt32());
            Assert.Equal(order.Id, answer.GetProperty("data").GetProperty("orderId").GetGuid());
        }

        [Fact]
        public async Task SendOtp_TextsTheCodeItAnswersWith()
        {
            // For example +15551234567: seven random digits after +1555, so the lookup below finds
            // this test's message.
            var to = "+1555" + Random.Shared.Next(1000000, 9999999);

            var answer = await Answer(await factory.CreateClient().PostAsJsonAsync("/public/send-otp", to), $"\"{to}\"");

            // EscapeDataString encodes the leading plus, which would otherwise be read as a space
            // in the query.
            var messages = await StandIn.GetFromJsonAsync<JsonElement>($"/_standin/twilio/messages?to={Uri.EscapeDataString(to)}");
            // The code returned in data must appear in the first message texted to that number.
            Assert.Contains(answer.GetProperty("data").GetString()!, messages.GetProperty("messages")[0].GetProperty("body").GetString());
        }

        #endregion

        #region Wallet

        /// <summary>
        /// A rider user and a wallet with the given balance are inserted in one save.
        /// </summary>
        private async Task<Wallet> AddWallet(decimal balance) => await Db(c =>
        {
            var wallet = new Wallet { User = NewUser(SolvonoInitialData.SolvonoRoles.Rider_Role_Key, "rider"), Balance = balance, IsActive = true, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            c.Wallets.Add(wallet);
            c.SaveChanges();
            return wallet;
        });

        [Fact]
        public async Task PayOut_RefusesMoreThanTheBalance_AndPaysOutWhatItHas()
        {
            var wallet = await AddWallet(50);
            var client = factory.CreateClient();

            // The anonymous object's UserId property takes its name from wallet.UserId. 80 exceeds
            // the balance of 50 and is refused; 20 succeeds and leaves 30.
            var refused = await Answer(await client.PostAsJsonAsync("/public/payOut-wallet", new { Amount = 80, wallet.UserId }), "Amount=80 (balance 50)");
            var paid = await Answer(await client.PostAsJsonAsync("/public/payOut-wallet", new { Amount = 20, wallet.UserId }), "Amount=20 (balance 50)");

            Assert.Equal(400, refused.GetProperty("status").GetInt32());
            Assert.Equal(200, paid.GetProperty("status").GetInt32());
            Assert.Equal(30, await Db(c => c.Wallets.AsNoTracking().First(w => w.Id == wallet.Id).Balance));
            // Single also proves the refused request wrote no withdrawal row, since two rows would
            // throw.
            Assert.Equal(TransactionStatus.Completed, await Db(c => c.WalletTransactions.AsNoTracking().Single(t => t.WalletId == wallet.Id && t.TransactionType == TransactionType.Withdrawal).Status));
        }

        [Fact]
        public async Task Withdrawal_GivesAStripeCheckoutLink_WhenTheBalanceCoversIt()
        {
            var wallet = await AddWallet(50);
            var client = factory.CreateClient();

            // The route is spelled as the app exposes it. As above, 80 is refused against 50 and
            // 20 is accepted.
            var refused = await Answer(await client.PostAsJsonAsync("/public/solvono-wallet-withdral", new { Amount = 80, wallet.UserId }), "Amount=80 (balance 50)");
            var link = await Answer(await client.PostAsJsonAsync("/public/solvono-wallet-withdral", new { Amount = 20, wallet.UserId }), "Amount=20 (balance 50)");

            Assert.Equal(400, refused.GetProperty("status").GetInt32());
            Assert.Equal(200, link.GetProperty("status").GetInt32());
            // On success, data holds the checkout link as a non-empty string.
            Assert.False(string.IsNullOrEmpty(link.GetProperty("data").GetString()));
        }

        #endregion

        #region Order details and push

        [Fact]
        public async Task OrderDetails_AreTheCustomersOwn_AndNeedAToken()
        {
            var (customer, order) = await Db(c => AddOrder(c, TestData.AddKitchen(c)));
            using var scope = factory.Services.CreateScope();
            var user = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Users.Find(customer.UserId)!;
            // The token is generated for the order's own customer, in a scope separate from the
            // HTTP call.
            var token = await scope.ServiceProvider.GetRequiredService<IJwtToken>().GenerateToken(user);
            var client = factory.CreateClient();

            // Without a header the request fails at the HTTP level with 401, so it is checked
            // directly rather than through Answer.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync($"/order/order-details?OrderId={order.Id}")).StatusCode);
            // The header is set on this client and applies to the following request.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var answer = await Answer(await client.GetAsync($"/order/order-details?OrderId={order.Id}"), "customer's token");

            Assert.Equal("Order details retrieved successfully", answer.GetProperty("message").GetString());
        }

        [Fact]
        public async Task NotificationSend_PushesTheMessage()
        {
            var token = TestData.Unique("device");

            var answer = await Answer(await factory.CreateClient().PostAsJsonAsync("/api/notifications/send", new { Token = token, Title = "Hello", Body = "Your food is on its way" }), $"Token={token}");

            // messageId sits at the top level of the reply, not under data.
            Assert.False(string.IsNullOrEmpty(answer.GetProperty("messageId").GetString()));
            // The push is confirmed by finding a recorded message with this device token and title
            // in FirebaseMessaging.SentMessages.
            Assert.Contains(FirebaseMessaging.SentMessages, m => m.Message.Token == token && m.Message.Notification.Title == "Hello");
        }

        #endregion

        #region Webhook

        private async Task<string> PaySheet(Guid userId, decimal amount, TransactionType type, Guid? orderId)
        {
            // The sheet uses a unique payer email, "usd" and the default cancellation token; only
            // its payment intent id is kept.
            var sheet = await factory.Services.GetRequiredService<IStripeService>().CreatePaymentSheet(TestData.Unique("payer") + "@test.local", userId, amount, "usd", type, orderId, default);
            return sheet.PaymentIntentId;
        }

        private async Task<string> Pay(string paymentIntentId)
        {
            // A non-success reply fails the test here; the body returned is the event JSON that
            // the webhook tests post.
            var paid = await StandIn.PostAsync($"/_standin/stripe/payment_intents/{paymentIntentId}/pay", null);
            paid.EnsureSuccessStatusCode();
            return await paid.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task Webhook_PaidOrderIntent_MarksTheOrdersTransactionPaid_AndAWrongSignatureIsRefused()
        {
            var (customer, order) = await Db(c => AddOrder(c, TestData.AddKitchen(c)));
            var intent = await PaySheet(customer.UserId, 12.34m, TransactionType.Order, order.Id);
            var transactionId = await Db(c =>
            {
                // The intent id is stored on the order's transaction so the webhook can find that
                // transaction by intent.
                var t = c.PaymentTransactions.First(t => t.OrderId == order.Id);
                t.PaymentIntentId = intent; c.SaveChanges(); return t.Id;
            });
            var paidEvent = await Pay(intent);

            // The wrong signature is tried first, so the unpaid check that follows proves a
            // refused event changed nothing before the valid post.
            Assert.Equal(HttpStatusCode.BadRequest, (await PostWebhook(paidEvent, "whsec_wrong")).StatusCode);
            Assert.False(await Db(c => c.PaymentTransactions.AsNoTracking().First(t => t.Id == transactionId).IsPaid));
            output.WriteLine("POST /webhook payment_intent.succeeded (order) signed whsec_wrong -> 400");

            Assert.Equal(HttpStatusCode.OK, (await PostWebhook(paidEvent)).StatusCode);
            Assert.True(await Db(c => c.PaymentTransactions.AsNoTracking().First(t => t.Id == transactionId).IsPaid));
            output.WriteLine("POST /webhook payment_intent.succeeded (order) signed whsec_standin -> 200, transaction IsPaid");
        }

        [Fact]
        public async Task Webhook_PaidTopUpIntent_AddsTheAmountReceivedToTheWallet()
        {
            var wallet = await AddWallet(0);
            var intent = await PaySheet(wallet.UserId, 12.34m, TransactionType.TopUp, null);
            // A top-up transaction row with no order is keyed only by its intent id.
            await Db(c => { c.PaymentTransactions.Add(new PaymentTransaction { UserId = wallet.UserId, PaymentIntentId = intent, Amount = 12.34m, PaymentType = TransactionType.TopUp, TransactionDate = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow }); return c.SaveChanges(); });

            var paidEvent = await Pay(intent);
            Assert.Equal(HttpStatusCode.OK, (await PostWebhook(paidEvent)).StatusCode);

            // Stripe's AmountReceived is in cents; the wallet holds dollars
            Assert.Equal(12.34m, await Db(c => c.Wallets.AsNoTracking().First(w => w.Id == wallet.Id).Balance));
            Assert.True(await Db(c => c.PaymentTransactions.AsNoTracking().First(t => t.PaymentIntentId == intent).IsPaid));

            // Stripe redelivers the same event: the wallet is credited once
            Assert.Equal(HttpStatusCode.OK, (await PostWebhook(paidEvent)).StatusCode);
            // The balance is still 12.34 and not 24.68.
            Assert.Equal(12.34m, await Db(c => c.Wallets.AsNoTracking().First(w => w.Id == wallet.Id).Balance));
        }

        [Fact]
        public async Task Webhook_PayoutEvents_SetTheWalletTransactionsStatus_AndMoveTheBalanceWhenPaidOrFailed()
        {
            // Each case gets its own wallet holding 100 and a withdrawal of 30, whose
            // StripeTransactionId is the payout id the event will carry.
            async Task<(Guid walletId, Guid transactionId, string payoutId)> Payout(TransactionStatus status)
            {
                var wallet = await AddWallet(100);
                var payoutId = "po_" + Guid.NewGuid().ToString("N");
                var transactionId = await Db(c =>
                {
                    var t = new WalletTransaction { WalletId = wallet.Id, Amount = 30, Status = status, StripeTransactionId = payoutId, TransactionType = TransactionType.Withdrawal, TransactionDate = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                    c.WalletTransactions.Add(t); c.SaveChanges(); return t.Id;
                });
                return (wallet.Id, transactionId, payoutId);
            }
            // Builds minimal event JSON by hand; doubled braces are interpolation escapes, each
            // event gets a fresh evt id, and amount 3000 cents equals the 30 withdrawn.
            string Event(string type, string payoutId, string status) =>
                $"{{\"id\":\"evt_{Guid.NewGuid():N}\",\"object\":\"event\",\"type\":\"{type}\",\"data\":{{\"object\":{{\"id\":\"{payoutId}\",\"object\":\"payout\",\"amount\":3000,\"currency\":\"usd\",\"status\":\"{status}\"}}}}}}";
            // Reads the transaction status and the wallet balance fresh after the webhook has run.
            async Task<(TransactionStatus, decimal)> After(Guid walletId, Guid transactionId) => await Db(c =>
                (c.WalletTransactions.AsNoTracking().First(t => t.Id == transactionId).Status, c.Wallets.AsNoTracking().First(w => w.Id == walletId).Balance));

            var paid = await Payout(TransactionStatus.Pending);
            var failed = await Payout(TransactionStatus.Pending);
            var inTransit = await Payout(TransactionStatus.Pending);
            var updatedToCanceled = await Payout(TransactionStatus.Pending);

            Assert.Equal(HttpStatusCode.OK, (await PostWebhook(Event("payout.paid", paid.payoutId, "paid"))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await PostWebhook(Event("payout.failed", failed.payoutId, "failed"))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await PostWebhook(Event("payout.in_transit", inTransit.payoutId, "in_transit"))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await PostWebhook(Event("payout.updated", updatedToCanceled.payoutId, "canceled"))).StatusCode);

            // paid takes 30 from 100, leaving 70; failed adds 30, giving 130; in-transit and
            // canceled leave the balance at 100 and change only the status.
            Assert.Equal((TransactionStatus.PAID, 70m), await After(paid.walletId, paid.transactionId));
            Assert.Equal((TransactionStatus.FAILED, 130m), await After(failed.walletId, failed.transactionId));
            Assert.Equal((TransactionStatus.INTRANSIT, 100m), await After(inTransit.walletId, inTransit.transactionId));
            Assert.Equal((TransactionStatus.CANCELLED, 100m), await After(updatedToCanceled.walletId, updatedToCanceled.transactionId));
        }

        [Fact]
        public async Task CancelOrRefund_CancelsAnUnpaidOrUncapturedIntent_RefundsAPaidOne_AndLeavesACanceledOne()
        {
            using var scope = factory.Services.CreateScope();
            // The casts reach CancelOrRefundPaymentIntentAsync on the concrete services; they
            // throw if a different type is registered.
            var payments = (PaymentService)scope.ServiceProvider.GetRequiredService<IPaymentService>();
            var unpaid = await PaySheet(Guid.NewGuid(), 5, TransactionType.TopUp, null);
            var paid = await PaySheet(Guid.NewGuid(), 7.5m, TransactionType.TopUp, null);
            // Only the second intent is paid, so the two intents are in different states.
            await Pay(paid);

            var cancelled = await payments.CancelOrRefundPaymentIntentAsync(unpaid, null, "requested_by_customer");
            var refunded = await payments.CancelOrRefundPaymentIntentAsync(paid, null, "requested_by_customer");
            // This runs after the first call cancelled the same intent, so no action is expected.
            var again = await payments.CancelOrRefundPaymentIntentAsync(unpaid, null, "requested_by_customer");
            // The intent object is built locally with status requires_capture instead of being
            // fetched, and it is passed with a null id to the kitchen service's variant.
            var held = new Stripe.PaymentIntent { Id = await PaySheet(Guid.NewGuid(), 5, TransactionType.TopUp, null), Status = "requires_capture" };
            var kitchens = (KitchenService)scope.ServiceProvider.GetRequiredService<IKitchenService>();
            Assert.Equal(PaymentIntentOperationStatus.Cancelled, (await kitchens.CancelOrRefundPaymentIntentAsync(null, held, "requested_by_customer")).Status);

            Assert.Equal(PaymentIntentOperationStatus.Cancelled, cancelled.Status);
            // The amount is in cents: 7.5 × 100 = 750.
            Assert.Equal((PaymentIntentOperationStatus.Refunded, 750m), (refunded.Status, refunded.Amount));
            Assert.Equal(PaymentIntentOperationStatus.NoActionTaken, again.Status);
        }

        #endregion
    }
}
