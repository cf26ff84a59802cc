/*
 * Drives the customer endpoints end to end through the test host from SolvonoFactory. Each test
 * first builds its own world with MakeWorldAsync: a kitchen, a food, a zone, a promotion and a
 * signed-in customer, all saved to the shared database. Requests go through Send, which logs the
 * status and message to the test output and returns the parsed JSON, so assertions can read the
 * body's status, message and data. Results are checked afterwards through Db, which opens a fresh
 * scope and DbContext on each call. The same helper also writes changes straight to the database
 * to set up cases the API won't reach by itself. Payment cases read intents from StandIn, mark
 * them paid there, and post its signed event to the webhook.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Solvono.Business.Abstract;
using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Shared.Constants;
using Solvono.Shared.Enums;
using Xunit.Abstractions;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    // The customer jobs over HTTP as the customer app calls them, and the rules they rest on
    [Collection(SolvonoCollection.Name)]
    public class CustomerServiceTests(SolvonoFactory factory, ITestOutputHelper output)
    {
        /// <summary>
        /// Shared by all tests: an HttpClient with a fixed local base address and bearer key. It
        /// reads payment intents by id and marks them paid through its _standin pay path. Because
        /// it is static, its default headers are set once here and it is never disposed.
        /// </summary>
        private static readonly HttpClient StandIn = new() { BaseAddress = new Uri("http://127.0.0.1:12111"), DefaultRequestHeaders = { { "Authorization", "Bearer sk_test_standin" } } };

        /// <summary>
        /// Everything one test needs from MakeWorldAsync. It holds the saved entities, whose Ids
        /// feed request URLs and bodies, and a client that already carries the customer's bearer
        /// token.
        /// </summary>
        private record World(Customer Customer, Kitchen Kitchen, FoodItem Food, FoodItemSectionOption Option, CustomerAddress Address, Promotion Promo, HttpClient Client);

        // A customer signed in, near a kitchen of their own with one food (20% off, 10% tax, one paid option),
        // a zone with a 5% service fee and a delivery band, and a 10% promotion
        private async Task<World> MakeWorldAsync()
        {
            // The scope and its DbContext live until the method returns, so the token is generated
            // while the scope is still open. After that, the returned entities are only read for
            // their Ids and values.
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            // A random point with latitude between -41 and -40 and longitude between 170 and 171.
            // This keeps worlds made by different tests in the shared database at different spots.
            // Every other coordinate below is an offset from this point.
            double lat = -40 - Random.Shared.NextDouble(), lon = 170 + Random.Shared.NextDouble();
            // Writes latitude first, then longitude, with invariant formatting so the decimal
            // separator is always a dot whatever the machine's culture. For example, offset (0.01,
            // 0) from (-40.5, 170.3) gives "-40.49,170.3".
            string Point(double dLat, double dLon) => FormattableString.Invariant($"{lat + dLat},{lon + dLon}");

            var kitchen = TestData.AddKitchen(context);
            kitchen.LongitudeLatitude = Point(0, 0);
            kitchen.DeliveryType = DeliveryType.Both;
            // Sets the kitchen's owning user to Active, whatever status TestData.AddKitchen left
            // it with.
            context.Users.Single(u => u.Id == kitchen.UserId).Status = UserStatus.Active;
            // Adds one timing per DayOfWeek, each running from midnight to 23:59:59. Every day of
            // the week therefore has an open slot covering the whole day except its last second.
            context.KitchenTimings.AddRange(Enum.GetValues<DayOfWeek>().Select(day => new KitchenTiming { KitchenId = kitchen.Id, DayOfWeek = day, OpeningTime = TimeSpan.Zero, ClosingTime = new TimeSpan(23, 59, 59), Status = true }));
            // The base price is 10 per unit. The discount, tax and paid option set next are where
            // the order totals asserted later come from.
            var food = TestData.AddFood(context, kitchen, TestData.Unique("biryani"), 10);
            food.Discount = 20;
            food.DiscountType = DiscountType.Percentage;
            food.GstTaxPercentage = 10;
            // The section is not added on its own. It reaches the context through the option's
            // FoodItemSection navigation when the option is added on the next lines.
            var section = new FoodItemSection { FoodItemId = food.Id, Title = "Extras", SectionType = "multiple", HasPrice = true };
            var option = new FoodItemSectionOption { FoodItemSection = section, Title = "Raita", Amount = 2 };
            context.FoodItemSectionOptions.Add(option);
            // A square zone reaching 0.02 degrees each way from the point, so it holds both the
            // kitchen and the address placed 0.01 away. Its 5% service fee on a 22 subtotal gives
            // the 1.1 CustomerCharges asserted later. Its one active band, from 0 to 50, has price
            // 4.
            context.Geofences.Add(new Geofence
            {
                Name = TestData.Unique("zone"), Status = GlobalEnums.Status.Active, ServiceFeeCommission = 5, KitchenCommission = 10, RiderCommission = 8, UserId = kitchen.UserId, CreatedAt = DateTime.UtcNow,
                Coordinates = [new Coordinate { Lattitude = lat - 0.02, Longitude = lon - 0.02 }, new Coordinate { Lattitude = lat - 0.02, Longitude = lon + 0.02 }, new Coordinate { Lattitude = lat + 0.02, Longitude = lon + 0.02 }, new Coordinate { Lattitude = lat + 0.02, Longitude = lon - 0.02 }],
                DeliveryDistanceCharges = [new DeliveryDistanceCharge { From = 0, To = 50, Price = 4, IsActive = true, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow }]
            });
            // Valid from a day ago to a day ahead, 10% off, with a minimum basket of 5 that the 22
            // subtotal clears. The order's 2.2 Discount is 10% of 22. PromoQuantity and ForUsers
            // are set so the code can be applied.
            var promo = new Promotion
            {
                KitchenId = kitchen.Id, UserId = kitchen.UserId, PromoCode = TestData.Unique("PROMO"), CodeName = "ten", Title = "Ten off", Description = "10%", PictureUri = "",
                Is_Percentage = true, Discount = 10, MinBasketValue = 5, PromoQuantity = 10, ForUsers = PromoForUsers.Both, Status = OfferStatus.Active,
                StartDate = DateTime.UtcNow.AddDays(-1), EndDate = DateTime.UtcNow.AddDays(1), CreatedAt = DateTime.UtcNow
            };
            context.Promotions.Add(promo);

            // A customer user who is Active, has a verified email and has an active Wallet that is
            // saved together with the user.
            var user = new User
            {
                Name = TestData.Unique("customer"), Email = TestData.Unique("customer") + "@test.local", RoleId = SolvonoInitialData.SolvonoRoles.Customer_Role_Key,
                Status = UserStatus.Active, Is_EmailOtpVerified = true, TimeZone = "UTC", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
                Wallet = new Wallet { IsActive = true, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow }
            };
            // The customer's only address, marked default and 0.01 degrees from the kitchen,
            // inside the zone. The delivery-fee, order and address tests all start from it.
            var address = new CustomerAddress { Address = "home", LongitudeLatitude = Point(0.01, 0), IsDefault = true, CreatedAt = DateTime.UtcNow };
            var customer = new Customer { User = user, PhoneNumber = "+15550100", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow, CustomerAddresses = [address] };
            context.Customers.Add(customer);
            // One SaveChanges writes the kitchen, timings, food, option, zone, promotion and the
            // whole customer graph. After it, their Ids can be used in requests.
            context.SaveChanges();

            var client = factory.CreateClient();
            // Every request from this client is authenticated as the new customer. The webhook
            // call later uses a separate client that lacks this header.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await scope.ServiceProvider.GetRequiredService<IJwtToken>().GenerateToken(user));
            return new World(customer, kitchen, food, option, address, promo, client);
        }

        // Status and message of an answer, written out for the closing note
        private async Task<JsonElement> Send(World w, HttpMethod method, string url, object body = null, HttpContent content = null)
        {
            // A ready HttpContent, such as multipart form data, takes priority over body.
            // Otherwise a non-null body is sent as JSON, and a null body sends no content.
            var request = new HttpRequestMessage(method, url) { Content = content ?? (body is null ? null : JsonContent.Create(body)) };
            var response = await w.Client.SendAsync(request);
            // The response must be JSON. JsonDocument.Parse throws on any other body, so an empty
            // or HTML reply fails the test at this point.
            var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
            // The body's own status field is preferred, because the service answers carry status,
            // message and data. For JSON that is not an object, the HTTP status code is logged
            // instead.
            string status = json.ValueKind == JsonValueKind.Object && json.TryGetProperty("status", out var s) ? s.ToString() : ((int)response.StatusCode).ToString();
            string message = json.ValueKind == JsonValueKind.Object && json.TryGetProperty("message", out var m) ? m.ToString() : json.ToString();
            output.WriteLine($"{method} {url} {(body is null ? "" : JsonSerializer.Serialize(body))} -> {status} {message}");
            return json;
        }

        /// <summary>
        /// Reads the status field inside the body. GetProperty throws when the body has no status
        /// property, and the test then fails with that exception.
        /// </summary>
        private static int Status(JsonElement json) => json.GetProperty("status").GetInt32();

        /// <summary>
        /// Two units of the world's food in its first size variant, with the one paid option,
        /// delivered by the kitchen and paid by card. PromoId stays null unless a test passes the
        /// promotion's id.
        /// </summary>
        private object OrderOf(World w, Guid? promoId = null) => new
        {
            KitchenId = w.Kitchen.Id, CustomerAddressId = w.Address.Id, PromoId = promoId, DeliverBy = (int)OrderDeliverBy.Kitchen, PaymentOption = "card",
            FoodItems = new[] { new { FoodItemId = w.Food.Id, SizeVariantId = w.Food.SizeVariants.First().Id, Quantity = 2, SectionOptionIds = new[] { w.Option.Id } } }
        };

        /// <summary>
        /// Places a plain order and returns its id. It fails the calling test at once if creation
        /// doesn't answer with status 200.
        /// </summary>
        private async Task<Guid> CreateOrderAsync(World w, Guid? promoId = null)
        {
            var json = await Send(w, HttpMethod.Post, "customer/create-order", OrderOf(w, promoId));
            Assert.Equal(200, Status(json));
            return json.GetProperty("data").GetProperty("orderId").GetGuid();
        }

        /// <summary>
        /// Each call opens its own scope and DbContext, so reads see what the API committed rather
        /// than entities tracked earlier. Write lambdas call SaveChanges and return its count only
        /// to fit the Func signature.
        /// </summary>
        private T Db<T>(Func<ApplicationDbContext, T> read)
        {
            using var scope = factory.Services.CreateScope();
            return read(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
        }

        [Fact]
        public async Task Profile_MeUpdateNameAndGraph()
        {
            var w = await MakeWorldAsync();

            // The me payload reports its id under a capitalised Id key, unlike the camel-case keys
            // read elsewhere.
            var me = await Send(w, HttpMethod.Get, "customer/me");
            Assert.Equal(w.Customer.Id, me.GetProperty("data").GetProperty("Id").GetGuid());

            // The profile update takes multipart form fields, so they go through content rather
            // than body.
            var form = new MultipartFormDataContent { { new StringContent("Test Customer"), "Name" }, { new StringContent("home cook fan"), "Biography" } };
            Assert.Equal("home cook fan", (await Send(w, HttpMethod.Put, "customer", content: form)).GetProperty("data").GetProperty("biography").GetString());
            var name = new MultipartFormDataContent { { new StringContent("Test"), "FirstName" }, { new StringContent("Customer"), "LastName" } };
            Assert.Equal(200, Status(await Send(w, HttpMethod.Put, "customer/customer-name", content: name)));
            // Without FirstName, the name update is refused with 400.
            Assert.Equal(400, Status(await Send(w, HttpMethod.Put, "customer/customer-name", content: new MultipartFormDataContent { { new StringContent("x"), "LastName" } })));
            // Both accepted updates above set the name to Test Customer, and the refused update
            // must not have changed it.
            Assert.Equal("Test Customer", Db(c => c.Users.Single(u => u.Id == w.Customer.UserId).Name));

            // Only checks that the graph answers with a success code; its body isn't read.
            var response = await w.Client.GetAsync("customer/graph?timePeriodFilter=Week");
            Assert.True(response.IsSuccessStatusCode);
        }

        [Fact]
        public async Task Browse_KitchensFoodsDealsReviewsOffersPromoAndDeliveryCharges()
        {
            var w = await MakeWorldAsync();
            // Escaped because the point contains a comma.
            string point = Uri.EscapeDataString(w.Address.LongitudeLatitude);

            // The listing is paged under data.responseData. The test only needs this kitchen to
            // appear somewhere on the first page of 50.
            var kitchens = await Send(w, HttpMethod.Get, $"customer/kitchens?LongitudeLatitude={point}&PageSize=50");
            Assert.Contains(kitchens.GetProperty("data").GetProperty("responseData").EnumerateArray(), k => k.GetProperty("id").GetGuid() == w.Kitchen.Id);
            // Coordinates that can't be read as a point are refused with 400.
            Assert.Equal(400, Status(await Send(w, HttpMethod.Get, "customer/kitchens?LongitudeLatitude=nowhere")));
            Assert.Equal(w.Kitchen.Id, (await Send(w, HttpMethod.Get, $"customer/kitchen/details?KitchenId={w.Kitchen.Id}&LatitudeLongitude={point}")).GetProperty("data").GetProperty("id").GetGuid());
            // A fresh random Guid matches no kitchen, so details come back 404. The other 404
            // cases in this file use the same approach.
            Assert.Equal(404, Status(await Send(w, HttpMethod.Get, $"customer/kitchen/details?KitchenId={Guid.NewGuid()}&LatitudeLongitude={point}")));
            // PageSize 1000 so that the food's category appears on the single page that is read.
            var cuisines = await Send(w, HttpMethod.Get, "customer/top-cuisines?PageSize=1000");
            Assert.Contains(cuisines.GetProperty("data").GetProperty("responseData").EnumerateArray(), c => c.GetProperty("id").GetGuid() == w.Food.CategoryId);
            // This endpoint and the next five are only checked to answer 200 for this customer.
            Assert.Equal(200, Status(await Send(w, HttpMethod.Get, $"customer/foods-by-category?CategoryId={w.Food.CategoryId}")));
            Assert.Equal(200, Status(await Send(w, HttpMethod.Get, "customer/free-delivery-foods")));
            Assert.Equal(200, Status(await Send(w, HttpMethod.Get, "customer/top-picks")));
            Assert.Equal(200, Status(await Send(w, HttpMethod.Get, $"customer/kitchen-deals?KitchenId={w.Kitchen.Id}")));
            Assert.Equal(200, Status(await Send(w, HttpMethod.Get, $"customer/kitchen-reviews?KitchenId={w.Kitchen.Id}")));
            Assert.Equal(200, Status(await Send(w, HttpMethod.Get, $"customer/offers?KitchenId={w.Kitchen.Id}")));

            var promo = await Send(w, HttpMethod.Get, $"customer/promo-details?PromoCode={w.Promo.PromoCode}&KitchenId={w.Kitchen.Id}");
            Assert.Equal(w.Promo.Id, promo.GetProperty("data").GetProperty("id").GetGuid());
            // With no KitchenId and an unknown code, the answer carries this exact message.
            Assert.Equal("Invalid promo code!", (await Send(w, HttpMethod.Get, "customer/promo-details?PromoCode=NOSUCHCODE")).GetProperty("message").GetString());

            // The delivery charge from the kitchen to the default address, which lies inside the
            // zone and its band.
            var charges = await Send(w, HttpMethod.Get, $"customer/deliverycharges?KitchenId={w.Kitchen.Id}&CustomerAddressId={w.Address.Id}");
            Assert.Equal(200, Status(charges));
            Assert.Equal(404, Status(await Send(w, HttpMethod.Get, $"customer/deliverycharges?KitchenId={Guid.NewGuid()}&CustomerAddressId={w.Address.Id}")));
        }

        [Fact]
        public async Task Favourites_AddListDelete()
        {
            var w = await MakeWorldAsync();

            Assert.Equal(200, Status(await Send(w, HttpMethod.Post, $"customer/add-favourite-kitchen?KitchenId={w.Kitchen.Id}")));
            // Adding the same kitchen a second time is a conflict, 409. A kitchen id that doesn't
            // exist gives 404.
            Assert.Equal(409, Status(await Send(w, HttpMethod.Post, $"customer/add-favourite-kitchen?KitchenId={w.Kitchen.Id}")));
            Assert.Equal(404, Status(await Send(w, HttpMethod.Post, $"customer/add-favourite-kitchen?KitchenId={Guid.NewGuid()}")));
            Assert.Equal(200, Status(await Send(w, HttpMethod.Post, $"customer/add-favourite-food?FoodId={w.Food.Id}")));
            // The combined bucket holds one entry per favourite: here, the kitchen and the food.
            Assert.Equal(2, (await Send(w, HttpMethod.Get, "customer/favourite-kitchens-foods")).GetProperty("data").GetProperty("favouriteBucket").GetArrayLength());
            Assert.Equal(1, (await Send(w, HttpMethod.Get, "customer/favourite-kitchen")).GetProperty("data").GetProperty("totalCount").GetInt32());
            Assert.Equal(1, (await Send(w, HttpMethod.Get, "customer/favourite-foods")).GetProperty("data").GetProperty("totalCount").GetInt32());
            // Deletion is addressed by the kitchen's and the food's own ids.
            Assert.Equal(200, Status(await Send(w, HttpMethod.Delete, $"customer/favourite-kitchen?FavouriteKitchenId={w.Kitchen.Id}")));
            Assert.Equal(200, Status(await Send(w, HttpMethod.Delete, $"customer/favourite-food?FavouriteFoodId={w.Food.Id}")));
            // A second delete of the same food finds nothing, so it answers 404.
            Assert.Equal(404, Status(await Send(w, HttpMethod.Delete, $"customer/favourite-food?FavouriteFoodId={w.Food.Id}")));
        }

        [Fact]
        public async Task Addresses_AddListUpdateMarkDefaultDelete_TheDefaultOneStays()
        {
            var w = await MakeWorldAsync();
            // A second address away from the world's point. The same coordinates and City are sent
            // with each write of it.
            var work = new { Address = "work", LongitudeLatitude = "-41.5,170.5", City = "Town" };

            Assert.Equal(200, Status(await Send(w, HttpMethod.Post, "customer/customer-address", work)));
            // Posting the same address again is refused as a duplicate.
            Assert.Equal(409, Status(await Send(w, HttpMethod.Post, "customer/customer-address", work)));
            var list = await Send(w, HttpMethod.Get, "customer/customer-address");
            // Two addresses: the default home from MakeWorldAsync, and work.
            Assert.Equal(2, list.GetProperty("data").GetProperty("totalCount").GetInt32());
            // The new address's id is read back from the database, matched by customer and address
            // text.
            Guid workId = Db(c => c.CustomerAddresses.Single(a => a.CustomerId == w.Customer.Id && a.Address == "work").Id);

            var updated = await Send(w, HttpMethod.Put, "customer/customer-address", new { Id = workId, Address = "office", LongitudeLatitude = "-41.5,170.5", City = "Town" });
            Assert.Equal("office", updated.GetProperty("data").GetProperty("address").GetString());
            // Marking work as default must clear the flag on home, so that only one default
            // remains.
            Assert.Equal(200, Status(await Send(w, HttpMethod.Put, $"customer/customer-address-mark-default?AddressId={workId}")));
            Assert.False(Db(c => c.CustomerAddresses.Single(a => a.Id == w.Address.Id).IsDefault));
            // Sending IsDefault false for the current default still leaves it default, as the next
            // line checks.
            Assert.Equal(200, Status(await Send(w, HttpMethod.Put, "customer/customer-address", new { Id = workId, Address = "new office", LongitudeLatitude = "-41.5,170.5", City = "Town", IsDefault = false })));
            Assert.True(Db(c => c.CustomerAddresses.Single(a => a.Id == workId).IsDefault));

            // The default address can't be deleted (400). Home, which is no longer default, can
            // be.
            Assert.Equal(400, Status(await Send(w, HttpMethod.Delete, $"customer/customer-address?AddressId={workId}")));
            Assert.Equal(200, Status(await Send(w, HttpMethod.Delete, $"customer/customer-address?AddressId={w.Address.Id}")));
        }

        [Fact]
        public async Task Cards_AddListUpdateDelete()
        {
            var w = await MakeWorldAsync();
            // A random 8-digit tail makes the number new on each run, so the first add is not a
            // duplicate.
            string number = "4242" + Random.Shared.Next(10000000, 99999999);
            var card = new { CardNumber = number, ExpiryDate = new DateTime(2030, 1, 1), CardHolderName = "Card Holder", PaymentMethodId = "pm_card_visa" };

            var added = await Send(w, HttpMethod.Post, "customer/card", card);
            Guid cardId = added.GetProperty("data").GetProperty("id").GetGuid();
            // Adding the same card again is 409, and the list then holds just the one card.
            Assert.Equal(409, Status(await Send(w, HttpMethod.Post, "customer/card", card)));
            Assert.Equal(1, (await Send(w, HttpMethod.Get, "customer/card")).GetProperty("data").GetProperty("totalCount").GetInt32());
            // The update keeps the same number and moves the expiry a year later.
            Assert.Equal(200, Status(await Send(w, HttpMethod.Put, "customer/card", new { Id = cardId, CardNumber = number, ExpiryDate = new DateTime(2031, 1, 1), CardHolderName = "Card Holder" })));
            // Delete takes the card's Guid under the PaymentMethodId query name. A second delete
            // of the same card is 404.
            Assert.Equal(200, Status(await Send(w, HttpMethod.Delete, $"customer/card?PaymentMethodId={cardId}")));
            Assert.Equal(404, Status(await Send(w, HttpMethod.Delete, $"customer/card?PaymentMethodId={cardId}")));
        }

        /// <summary>
        /// The main money path runs in order: totals, then the intent, then the webhook, then promo
        /// reuse. Each step relies on the one before it.
        /// </summary>
        [Fact]
        public async Task CreateOrder_TotalsWithTaxesDiscountsPromoServiceFeeAndDelivery_AndAnUnpaidTransactionForTheWebhook()
        {
            var w = await MakeWorldAsync();
            // The fee is read from the endpoint rather than fixed, so the totals follow whatever
            // band price it returns.
            decimal deliveryFee = (await Send(w, HttpMethod.Get, $"customer/deliverycharges?KitchenId={w.Kitchen.Id}&CustomerAddressId={w.Address.Id}")).GetProperty("data").GetDecimal();

            // The order answer carries a payment intent whose id starts with pi_, together with
            // the new order's id.
            var sheet = await Send(w, HttpMethod.Post, "customer/create-order", OrderOf(w, w.Promo.Id));
            Assert.StartsWith("pi_", sheet.GetProperty("data").GetProperty("paymentIntent").GetString());
            Guid orderId = sheet.GetProperty("data").GetProperty("orderId").GetGuid();

            // Loads the order with its transaction, items, sections and options in one read from a
            // fresh context.
            var order = Db(c => c.Orders.Include(o => o.PaymentTransaction).Include(o => o.OrderFoodItems).ThenInclude(i => i.OrderFoodItemSections).ThenInclude(s => s.OrderFoodItemSectionOptions).Single(o => o.Id == orderId));
            // (10 - 20% + 2 option) + 10% tax = 11 a unit, two units
            Assert.Equal(22m, order.SubTotal);
            // The promo discount is 10% of 22 = 2.2. The zone's 5% service fee on 22 gives
            // CustomerCharges of 1.1.
            Assert.Equal(2.2m, order.Discount);
            Assert.Equal(1.1m, order.CustomerCharges);
            Assert.Equal(deliveryFee, order.DeliveryFee);
            // The grand total is subtotal minus promo plus service fee plus delivery. With a fee
            // of 4 that is 22 - 2.2 + 1.1 + 4 = 24.9.
            Assert.Equal(22m - 2.2m + 1.1m + deliveryFee, order.GrandTotal);
            Assert.Equal(OrderStatus.Pending, order.Status);
            // The item's own discount is 20% of the base price 10.
            Assert.Equal(2m, order.OrderFoodItems.Single().Discount);
            Assert.Equal("Raita", order.OrderFoodItems.Single().OrderFoodItemSections.Single().OrderFoodItemSectionOptions.Single().Title);
            // The order starts unpaid, with a transaction for the full grand total. The webhook
            // step below is what sets IsPaid.
            Assert.False(order.PaymentTransaction.IsPaid);
            Assert.Equal(order.GrandTotal, order.PaymentTransaction.Amount);

            // The stand-in's intent carries what PaymentService's webhook reads
            var intent = JsonDocument.Parse(await StandIn.GetStringAsync($"v1/payment_intents/{order.PaymentTransaction.PaymentIntentId}")).RootElement;
            Assert.Equal(orderId.ToString(), intent.GetProperty("metadata").GetProperty("order_id").GetString());
            // The intent's amount is in cents, taken from the grand total times 100: 24.9 becomes
            // 2490.
            Assert.Equal((long)(order.GrandTotal * 100), intent.GetProperty("amount").GetInt64());

            // Paid at the stand-in, the signed event reaches the webhook and the order's transaction is paid
            var paidEvent = await (await StandIn.PostAsync($"_standin/stripe/payment_intents/{order.PaymentTransaction.PaymentIntentId}/pay", null)).Content.ReadAsStringAsync();
            // The event text is posted exactly as received, because the signature is computed over
            // this same text.
            var webhook = new HttpRequestMessage(HttpMethod.Post, "/webhook") { Content = new StringContent(paidEvent, System.Text.Encoding.UTF8, "application/json") };
            // Signed with OutsideServicesTests.Sign over the very text that is posted, under the
            // Stripe-Signature header.
            webhook.Headers.Add("Stripe-Signature", OutsideServicesTests.Sign(paidEvent, "whsec_standin"));
            // A fresh client without the customer's bearer token is enough for the webhook to
            // succeed.
            Assert.True((await factory.CreateClient().SendAsync(webhook)).IsSuccessStatusCode);
            // The webhook matched the event to this order's transaction and marked it paid.
            Assert.True(Db(c => c.PaymentTransactions.Single(t => t.OrderId == orderId).IsPaid));

            // The promotion is claimed: a second order can't use it
            Assert.Equal("Promo code already used!", (await Send(w, HttpMethod.Post, "customer/create-order", OrderOf(w, w.Promo.Id))).GetProperty("message").GetString());
        }

        [Fact]
        public async Task CreateOrder_Mistakes_UnknownKitchenFarAddressAndPromoBelowTheBasket()
        {
            var w = await MakeWorldAsync();
            // A kitchen id that doesn't exist gives 404.
            var unknownKitchen = await Send(w, HttpMethod.Post, "customer/create-order", new { KitchenId = Guid.NewGuid(), CustomerAddressId = w.Address.Id, FoodItems = new[] { new { FoodItemId = w.Food.Id, SizeVariantId = w.Food.SizeVariants.First().Id, Quantity = 1 } } });
            Assert.Equal(404, Status(unknownKitchen));
            // An order with no food items and no address is refused with 400.
            Assert.Equal(400, Status(await Send(w, HttpMethod.Post, "customer/create-order", new { KitchenId = w.Kitchen.Id, FoodItems = Array.Empty<object>() })));

            // Raising the promo's minimum to 100 puts the 22 basket below it. The answer's message
            // starts with that minimum.
            Db(c => { c.Promotions.Single(p => p.Id == w.Promo.Id).MinBasketValue = 100; return c.SaveChanges(); });
            Assert.StartsWith("Minimum basket value for this promo code is 100", (await Send(w, HttpMethod.Post, "customer/create-order", OrderOf(w, w.Promo.Id))).GetProperty("message").GetString());

            // Moving the address to 10,10 puts it far outside the zone and its band, so the order
            // is refused on distance.
            Db(c => { c.CustomerAddresses.Single(a => a.Id == w.Address.Id).LongitudeLatitude = "10,10"; return c.SaveChanges(); });
            Assert.Equal("Delivery is not available at this distance!", (await Send(w, HttpMethod.Post, "customer/create-order", OrderOf(w))).GetProperty("message").GetString());
        }

        [Fact]
        public async Task DealOrder_TakesTheDealsDiscountAndFreeDelivery()
        {
            var w = await MakeWorldAsync();
            var deal = Db(c =>
            {
                // Half off, free delivery, valid from a day ago to a day ahead, with an empty
                // Image.
                var d = new Deal { KitchenId = w.Kitchen.Id, Name = TestData.Unique("deal"), Discount = 50, DiscountType = DiscountType.Percentage, IsActive = true, IsFreeDelivery = true, From = DateTime.UtcNow.AddDays(-1), To = DateTime.UtcNow.AddDays(1), Image = "" };
                c.Deals.Add(d);
                // Ties the deal to the food's first size variant, the same one the other orders
                // use.
                c.DealFoods.Add(new DealFood { Deal = d, FoodSizeVariantId = w.Food.SizeVariants.First().Id });
                c.SaveChanges();
                return d;
            });

            var sheet = await Send(w, HttpMethod.Post, "customer/order-deal", new { DealId = deal.Id, CustomerAddressId = w.Address.Id, DeliverBy = (int)OrderDeliverBy.Kitchen });
            Guid orderId = sheet.GetProperty("data").GetProperty("orderId").GetGuid();
            var order = Db(c => c.Orders.Include(o => o.OrderDeal).Single(o => o.Id == orderId));
            Assert.Equal(5.5m, order.SubTotal); // (10 - 50%) + 10% tax
            // Free delivery makes the fee 0 even though the zone's band has a price.
            Assert.Equal(0m, order.DeliveryFee);
            // The deal discount is 50% of the base price 10 = 5, taken before tax.
            Assert.Equal(5m, order.OrderDeal.Discount);
            Assert.Equal(deal.Id, order.DealId);
            // A deal id that doesn't exist gives 404.
            Assert.Equal(404, Status(await Send(w, HttpMethod.Post, "customer/order-deal", new { DealId = Guid.NewGuid(), CustomerAddressId = w.Address.Id })));
        }

        /// <summary>
        /// Each of the three orders is put into a different state before it is cancelled.
        /// </summary>
        [Fact]
        public async Task CancelOrder_UnpaidStopsThePayment_PaidIsRefunded_AcceptedCantBeCancelled()
        {
            var w = await MakeWorldAsync();
            // An unpaid order cancels with the plain message and ends in status Cancelled.
            Guid unpaid = await CreateOrderAsync(w);
            Assert.Equal("Order cancelled successfully", (await Send(w, HttpMethod.Put, "customer/cancel-order", new { OrderId = unpaid, CancelReason = "changed my mind" })).GetProperty("message").GetString());
            Assert.Equal(OrderStatus.Cancelled, Db(c => c.Orders.Single(o => o.Id == unpaid).Status));
            // Cancelling an order that is already cancelled is refused with 400.
            Assert.Equal(400, Status(await Send(w, HttpMethod.Put, "customer/cancel-order", new { OrderId = unpaid })));

            // This order is paid at StandIn, then marked paid in the database. Cancelling it then
            // refunds the payment and sets IsRefunded.
            Guid paid = await CreateOrderAsync(w);
            string intentId = Db(c => c.PaymentTransactions.Single(t => t.OrderId == paid).PaymentIntentId);
            (await StandIn.PostAsync($"_standin/stripe/payment_intents/{intentId}/pay", null)).EnsureSuccessStatusCode();
            Db(c => { c.PaymentTransactions.Single(t => t.OrderId == paid).IsPaid = true; return c.SaveChanges(); }); // as the webhook marks it
            Assert.Equal("Order cancelled successfully, payment refunded", (await Send(w, HttpMethod.Put, "customer/cancel-order", new { OrderId = paid })).GetProperty("message").GetString());
            Assert.True(Db(c => c.PaymentTransactions.Single(t => t.OrderId == paid).IsRefunded));

            Guid accepted = await CreateOrderAsync(w);
            // Once the order is Accepted, the customer can no longer cancel it: 400.
            Db(c => { c.Orders.Single(o => o.Id == accepted).Status = OrderStatus.Accepted; return c.SaveChanges(); });
            Assert.Equal(400, Status(await Send(w, HttpMethod.Put, "customer/cancel-order", new { OrderId = accepted })));
        }

        [Fact]
        public async Task Orders_ListsOrderAgainDeleteUnpaidAndTimeRequest()
        {
            var w = await MakeWorldAsync();
            Guid orderId = await CreateOrderAsync(w);

            // The new customer has exactly this one pending order.
            Assert.Equal(1, (await Send(w, HttpMethod.Get, "customer/orders-foods?status=Pending")).GetProperty("data").GetProperty("totalCount").GetInt32());
            Assert.Equal(200, Status(await Send(w, HttpMethod.Get, "customer/orders-kitchens?status=Cancelled")));
            // Order again answers with the kitchen the order came from.
            Assert.Equal(w.Kitchen.Id, (await Send(w, HttpMethod.Get, $"customer/order-again?OrderId={orderId}")).GetProperty("data").GetProperty("kitchenId").GetGuid());

            var (fresh, expired) = Db(c =>
            {
                // Two pending requests, each with a 10-minute expiry. One is made now; the other
                // is dated 30 minutes ago and so is already past its expiry.
                var a = new OrderTimeRequest { OrderId = orderId, Status = GlobalEnums.Status.Pending, ExpiryTime = TimeSpan.FromMinutes(10), CreatedAt = DateTime.UtcNow };
                var b = new OrderTimeRequest { OrderId = orderId, Status = GlobalEnums.Status.Pending, ExpiryTime = TimeSpan.FromMinutes(10), CreatedAt = DateTime.UtcNow.AddMinutes(-30) };
                c.OrderTimeRequests.AddRange(a, b);
                c.SaveChanges();
                return (a.Id, b.Id);
            });
            Assert.Equal(200, Status(await Send(w, HttpMethod.Put, $"customer/order-time-request-accept?OrderTimeRequestId={fresh}")));
            // Accepting the same request a second time gives the already-answered message.
            Assert.Equal("Time request is already answered!", (await Send(w, HttpMethod.Put, $"customer/order-time-request-accept?OrderTimeRequestId={fresh}")).GetProperty("message").GetString());
            Assert.Equal("Time request has expired!", (await Send(w, HttpMethod.Put, $"customer/order-time-request-accept?OrderTimeRequestId={expired}")).GetProperty("message").GetString());

            // Deleting the unpaid order removes both it and its payment transaction. A second
            // delete then finds nothing and gives 404.
            Assert.Equal(200, Status(await Send(w, HttpMethod.Delete, $"customer/unpaid-order?OrderId={orderId}")));
            Assert.False(Db(c => c.Orders.Any(o => o.Id == orderId) || c.PaymentTransactions.Any(t => t.OrderId == orderId)));
            Assert.Equal(404, Status(await Send(w, HttpMethod.Delete, $"customer/unpaid-order?OrderId={orderId}")));
        }

        [Fact]
        public async Task Reviews_PendingAddUpdate_AndComplaints()
        {
            var w = await MakeWorldAsync();
            Guid orderId = await CreateOrderAsync(w);
            // A rider with its own active user, needed for the rider review and the complaint.
            var rider = Db(c =>
            {
                var r = new Rider { User = new User { Name = TestData.Unique("rider"), Email = TestData.Unique("rider") + "@test.local", RoleId = SolvonoInitialData.SolvonoRoles.Rider_Role_Key, Status = UserStatus.Active, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow }, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                c.Riders.Add(r);
                c.SaveChanges();
                return r;
            });
            // A pending order can't be reviewed yet. It is then set to Delivered with this rider,
            // so that reviews open.
            Assert.Equal("Only delivered orders can be reviewed!", (await Send(w, HttpMethod.Post, "customer/add-order-review", new { OrderId = orderId, Rating = 5 })).GetProperty("message").GetString());
            Db(c => { var o = c.Orders.Single(o => o.Id == orderId); o.Status = OrderStatus.Delivered; o.RiderId = rider.Id; return c.SaveChanges(); });

            // The one delivered order waits for both an order review and a rider review.
            Assert.Equal(1, (await Send(w, HttpMethod.Get, "customer/pending-reviews-to-orders")).GetProperty("data").GetProperty("totalCount").GetInt32());
            Assert.Equal(1, (await Send(w, HttpMethod.Get, "customer/pending-reviews-to-rider")).GetProperty("data").GetProperty("totalCount").GetInt32());
            Assert.Equal(200, Status(await Send(w, HttpMethod.Post, "customer/add-order-review", new { OrderId = orderId, Rating = 4, Comment = "tasty" })));
            // A second order review for the same order is 409.
            Assert.Equal(409, Status(await Send(w, HttpMethod.Post, "customer/add-order-review", new { OrderId = orderId, Rating = 4 })));
            Assert.Equal(200, Status(await Send(w, HttpMethod.Post, "customer/add-rider-review", new { OrderId = orderId, Rating = (int)Rating.Five, Comment = "quick" })));
            // After the order review is added, the order no longer appears among those waiting for
            // one.
            Assert.Equal(0, (await Send(w, HttpMethod.Get, "customer/pending-reviews-to-orders")).GetProperty("data").GetProperty("totalCount").GetInt32());

            // Review ids are read from the database and used for the updates.
            Guid orderReview = Db(c => c.CustomerOrderReviews.Single(r => r.OrderId == orderId).Id);
            Guid riderReview = Db(c => c.CustomerRiderReviews.Single(r => r.OrderId == orderId).Id);
            Assert.Equal(200, Status(await Send(w, HttpMethod.Put, "customer/update-order-review", new { Id = orderReview, Rating = 5, Comment = "even better" })));
            Assert.Equal(200, Status(await Send(w, HttpMethod.Put, "customer/update-rider-review", new { Id = riderReview, Rating = 3 })));
            // A rating of 9 is refused with 400, so the Three from the previous update stays.
            Assert.Equal(400, Status(await Send(w, HttpMethod.Put, "customer/update-rider-review", new { Id = riderReview, Rating = 9 })));
            Assert.Equal(Rating.Three, Db(c => c.CustomerRiderReviews.Single(r => r.Id == riderReview).Rating));

            // A complaint naming the kitchen and the rider is accepted; an empty body is 400.
            Assert.Equal(200, Status(await Send(w, HttpMethod.Post, "customer/add-complaint", new { KitchenId = w.Kitchen.Id, RiderId = rider.Id })));
            Assert.Equal(400, Status(await Send(w, HttpMethod.Post, "customer/add-complaint", new { })));
        }

        [Fact]
        public async Task Notifications_ListAndRead_AndInviteAFriend()
        {
            var w = await MakeWorldAsync();
            Guid notificationId = Db(c =>
            {
                // One unread notification for this customer, saved directly to the database.
                var n = new AppCustomerNotification { CustomerId = w.Customer.Id, Title = "Order ready", Details = "on its way", Type = "Order", CreatedAt = DateTime.UtcNow };
                c.AppCustomerNotifications.Add(n);
                c.SaveChanges();
                return n.Id;
            });

            Assert.Equal(1, (await Send(w, HttpMethod.Get, "customer/notificatons")).GetProperty("data").GetProperty("totalCount").GetInt32());
            // Reading the notification sets IsRead; an unknown id gives 404.
            Assert.Equal(200, Status(await Send(w, HttpMethod.Put, $"customer/read-notification?CustomerNotificationId={notificationId}")));
            Assert.True(Db(c => c.AppCustomerNotifications.Single(n => n.Id == notificationId).IsRead));
            Assert.Equal(404, Status(await Send(w, HttpMethod.Put, $"customer/read-notification?CustomerNotificationId={Guid.NewGuid()}")));

            // A unique address, so this customer's invite count is exactly one.
            string friend = TestData.Unique("friend") + "@test.local";
            Assert.Equal(200, Status(await Send(w, HttpMethod.Post, "customer/invite-friend", new { Email = friend })));
            Assert.Equal(1, Db(c => c.InviteFriends.Count(i => i.CustomerId == w.Customer.Id)));
            // A malformed email address is refused with 400.
            Assert.Equal(400, Status(await Send(w, HttpMethod.Post, "customer/invite-friend", new { Email = "not-an-email" })));
        }

        [Fact]
        public async Task Admin_CustomerDetailsStatusAndBlock()
        {
            var w = await MakeWorldAsync();
            // Calls ICustomerService directly rather than over HTTP, in its own scope.
            using var scope = factory.Services.CreateScope();
            // Gives the accessor a context whose user carries the super admin key as
            // NameIdentifier. Code that reads the current user through the accessor during these
            // calls then sees that id.
            scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
            {
                User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key.ToString())], "test"))
            };
            var service = scope.ServiceProvider.GetRequiredService<ICustomerService>();

            // The two trailing arguments are passed as null. The details carry the customer's
            // email, and an unknown id gives status 404.
            var details = await service.GetCustomerAsync(w.Customer.Id, null, null);
            Assert.Equal(w.Customer.User.Email, details.Data.Customer.Email);
            Assert.Equal(404, (await service.GetCustomerAsync(Guid.NewGuid(), null, null)).Status);

            // Blocking needs a BlockReason: an empty dto gets 400. A dto with a reason gets 200
            // and sets the user to Blocked.
            Assert.Equal(400, (await service.BlockCustomer(w.Customer.Id, new BlockCustomerDto(), default)).Status);
            Assert.Equal(200, (await service.BlockCustomer(w.Customer.Id, new BlockCustomerDto { BlockReason = "abuse" }, default)).Status);
            Assert.Equal(UserStatus.Blocked, Db(c => c.Users.Single(u => u.Id == w.Customer.UserId).Status));
            // Setting the status back to Active clears the customer's BlockReason.
            Assert.Equal(200, (await service.UpdateCustomerStatusAsync(w.Customer.Id, UserStatus.Active, default)).Status);
            Assert.Null(Db(c => c.Customers.Single(u => u.Id == w.Customer.Id).BlockReason));

            // Page 1 with size 5, all statuses, searched by Email for this customer's unique
            // address with sort key -Date. Exactly one customer matches.
            var all = await service.GetAllCustomersAsync(new Shared.Models.Pagination.PaginationFilter(1, 5), UserStatus.All, "Email", w.Customer.User.Email, "-Date");
            Assert.Equal(1, all.Data.totalCount);
        }
    }
}
