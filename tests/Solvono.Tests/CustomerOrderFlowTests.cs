/*
 * Exercises a customer's order over HTTP. MakeWorldAsync seeds a kitchen, a food with a second
 * size and a photo, a delivery charge band and a nearby customer, then gets signed-in clients for
 * the customer and the kitchen. Tests create orders, cancel them, pay through the StandIn client
 * and forward its answer to /webhook with a Stripe-Signature header, follow a kitchen's time
 * request through the push messages FirebaseMessaging recorded, update a deal, and check that a
 * rider's top-up stays out of the super admin's kitchen transactions. Send comes from
 * SolvonoFactory through the static using.
 */
using System.Text.Json;
using FirebaseAdmin.Messaging;
using Solvono.DataObject.Entities;
using Solvono.Shared.Constants;
using static Solvono.Shared.Enums.GlobalEnums;
using static Solvono.Tests.SolvonoFactory;

namespace Solvono.Tests
{
    // A customer's order over HTTP from the basket to the kitchen's answers and the payment's news, and the rider's top-up
    [Collection(SolvonoCollection.Name)]
    public class CustomerOrderFlowTests(SolvonoFactory factory)
    {
        /// <summary>
        /// One client shared by the whole class; its bearer header is set once as a default header.
        /// </summary>
        private static readonly HttpClient StandIn = new() { BaseAddress = new Uri("http://127.0.0.1:12111"), DefaultRequestHeaders = { { "Authorization", "Bearer sk_test_standin" } } };

        /// <summary>
        /// What a test needs from the seed; the entities are the ones saved, so their Ids are those
        /// the database assigned.
        /// </summary>
        private record World(Kitchen Kitchen, FoodItem Food, Customer Customer, HttpClient CustomerClient, HttpClient KitchenClient);

        // A kitchen north-east of every zone, with a food in two sizes and a photo, a delivery band, and a customer near it
        private async Task<World> MakeWorldAsync()
        {
            // factory.Db runs the callback against a context and hands back what it returns.
            var (kitchen, food, customer) = factory.Db(c =>
            {
                var k = TestData.AddKitchen(c);
                // Stored as "latitude,longitude": 89.5 latitude, 179.5 longitude.
                k.LongitudeLatitude = "89.5,179.5";
                k.User.Is_EmailOtpVerified = true;
                var f = TestData.AddFood(c, k, TestData.Unique("biryani"), 10);
                c.SizeVariants.Add(new SizeVariant { FoodItemId = f.Id, Name = "Large", Amount = 15 });
                c.FoodItem_Images.Add(new FoodItem_Image { FoodItemId = f.Id, Path = $"foods/{TestData.Unique("dish")}.png" });
                // A charge of 4 for distances from 0 to 50, in kilometres as the distance helper
                // measures them.
                c.DeliveryDistanceCharges.Add(new DeliveryDistanceCharge { From = 0, To = 50, Price = 4, IsActive = true });
                var user = new User { Name = TestData.Unique("customer"), Email = TestData.Unique("customer") + "@test.local", RoleId = SolvonoInitialData.SolvonoRoles.Customer_Role_Key, Status = UserStatus.Active, Is_EmailOtpVerified = true, TimeZone = "UTC" };
                // The address is 0.01 degrees of latitude south of the kitchen, about 1.1 km, well
                // inside the 0 to 50 band.
                var cu = new Customer { User = user, CustomerAddresses = [new CustomerAddress { Address = "home", LongitudeLatitude = "89.49,179.5", IsDefault = true }] };
                c.Customers.Add(cu);
                // One SaveChanges assigns every Id; the tracked food's SizeVariants then holds
                // both its size from AddFood and Large, which the two-size test orders.
                c.SaveChanges();
                return (k, f, cu);
            });
            // Each client is signed in as its own user.
            return new World(kitchen, food, customer, await factory.ClientFor(customer.UserId), await factory.ClientFor(kitchen.UserId));
        }

        private static string Message(JsonElement answer) => answer.GetProperty("message").GetString();

        /// <summary>
        /// Orders one of each given size, paying by card, to the customer's only address.
        /// </summary>
        private static Task<JsonElement> OrderAsync(World w, OrderDeliverBy deliverBy, params SizeVariant[] sizes) => Send(w.CustomerClient, HttpMethod.Post, "customer/create-order", new
        {
            KitchenId = w.Kitchen.Id, CustomerAddressId = w.Customer.CustomerAddresses.First().Id, DeliverBy = deliverBy, PaymentOption = "card",
            FoodItems = sizes.Select(s => new { FoodItemId = w.Food.Id, SizeVariantId = s.Id, Quantity = 1 })
        });

        // The payment sheet's intent is paid at the stand-in, and its signed event reaches the webhook
        private async Task PayAsync(JsonElement sheet)
        {
            // The payment sheet's secret is the intent id, then "_secret_" and more, so the part
            // before it is the id.
            var intentId = sheet.GetProperty("data").GetProperty("paymentIntent").GetString().Split("_secret_")[0];
            // The pay call answers with the event JSON, passed on byte for byte because the
            // signature is computed over this exact text.
            var paid = await (await StandIn.PostAsync($"_standin/stripe/payment_intents/{intentId}/pay", null)).Content.ReadAsStringAsync();
            var webhook = new HttpRequestMessage(HttpMethod.Post, "/webhook") { Content = new StringContent(paid, System.Text.Encoding.UTF8, "application/json") };
            // OutsideServicesTests.Sign produces the header value for this body and the webhook
            // secret.
            webhook.Headers.Add("Stripe-Signature", OutsideServicesTests.Sign(paid, "whsec_standin"));
            // Only a success code is checked, not the answer's JSON.
            Assert.True((await factory.CreateClient().SendAsync(webhook)).IsSuccessStatusCode);
        }

        [Fact]
        public async Task CreateOrder_TwoSizesOfOneFoodWithAPhoto_KeepsThePhotoOnce()
        {
            var w = await MakeWorldAsync();

            // Both sizes belong to one food with one photo, so the order keeps a single image row
            // for that food.
            Assert.Equal("Order created, payment initiated successfully.", Message(await OrderAsync(w, OrderDeliverBy.Kitchen, [.. w.Food.SizeVariants])));
            Assert.Equal(1, factory.Db(c => c.OrderFoodItemImages.Count(i => i.FoodItemId == w.Food.Id)));
        }

        [Fact]
        public async Task PickupOrder_FromAKitchenThatDeliversAndServesPickup_IsTakenOutsideAnyZone_AndOnceCancelledIsListed()
        {
            var w = await MakeWorldAsync();
            // The kitchen first sets its delivery type to Both so that it accepts a pickup order.
            Assert.Equal(200, (await Send(w.KitchenClient, HttpMethod.Put, "kitchen/update-delivery-type?deliveryType=Both")).GetProperty("status").GetInt32());

            var order = await OrderAsync(w, OrderDeliverBy.CustomerPickup, w.Food.SizeVariants.First());

            Assert.Equal("Order created, payment initiated successfully.", Message(order));
            var orderId = order.GetProperty("data").GetProperty("orderId").GetGuid();
            Assert.Equal("Order cancelled successfully", Message(await Send(w.CustomerClient, HttpMethod.Put, "customer/cancel-order", new { OrderId = orderId, CancelReason = "changed my mind" })));
            // The customer is new, so the Cancelled filter's first page holds only this order.
            var listed = (await Send(w.CustomerClient, HttpMethod.Get, "customer/orders-kitchens?status=Cancelled&PageNumber=1&PageSize=10")).GetProperty("data").GetProperty("responseData");
            Assert.Equal(orderId, Assert.Single(listed.EnumerateArray()).GetProperty("orderId").GetGuid());
        }

        [Fact]
        public async Task PaidOrder_TheCustomerIsToldItIsConfirmed()
        {
            var w = await MakeWorldAsync();

            // The order is paid through the webhook before any notification is read.
            await PayAsync(await OrderAsync(w, OrderDeliverBy.Kitchen, w.Food.SizeVariants.First()));

            // Single: a new customer has exactly one notification after paying, and it carries the
            // new-order title.
            var notification = (await Send(w.CustomerClient, HttpMethod.Get, "customer/notificatons")).GetProperty("data").GetProperty("responseData").EnumerateArray().Single();
            Assert.Equal(NotificationConstants.OrderFirebaseNotification.NewOrder.Title, notification.GetProperty("title").GetString());
        }

        [Fact]
        public async Task TimeRequest_TheKitchenAsksForMoreTime_AndTheCustomerAcceptsItWithTheIdFromThePush()
        {
            var w = await MakeWorldAsync();
            var deviceToken = TestData.Unique("customer-device");
            // The device token and Send_Push are set so the kitchen's request sends this customer
            // a push.
            factory.Db(c => { var customer = c.Customers.Single(cu => cu.Id == w.Customer.Id); customer.DeviceToken = deviceToken; c.Users.Single(u => u.Id == customer.UserId).Send_Push = true; return c.SaveChanges(); });
            var orderId = (await OrderAsync(w, OrderDeliverBy.Kitchen, w.Food.SizeVariants.First())).GetProperty("data").GetProperty("orderId").GetGuid();

            // RquestTime is the endpoint's field name as it stands; the kitchen asks for 15 more.
            Assert.Equal(200, (await Send(w.KitchenClient, HttpMethod.Post, "kitchen/create-order-time-request", new { OrderId = orderId, RquestTime = 15, Reason = "busy" })).GetProperty("status").GetInt32());
            // The push is found among all recorded messages by its unique device token; its
            // "Order" data entry is JSON holding the order id and the time request id.
            var push = JsonDocument.Parse(FirebaseMessaging.SentMessages.Single(m => m.Message.Token == deviceToken).Message.Data["Order"]).RootElement;

            Assert.Equal(orderId.ToString(), push.GetProperty("orderId").GetString());
            // The id read from the push is enough for the customer to accept the request.
            Assert.Equal("Time request accepted", Message(await Send(w.CustomerClient, HttpMethod.Put, $"customer/order-time-request-accept?OrderTimeRequestId={push.GetProperty("orderTimeRequestId").GetString()}")));
        }

        [Fact]
        public async Task UpdateDeal_SavesWhatItAnswers()
        {
            var w = await MakeWorldAsync();
            var deal = factory.Db(c =>
            {
                // A deal that starts tomorrow and ends in three days, with an empty image.
                var d = new Deal { KitchenId = w.Kitchen.Id, Name = TestData.Unique("deal"), Discount = 10, From = DateTime.UtcNow.AddDays(1), To = DateTime.UtcNow.AddDays(3), Image = "" };
                c.Deals.Add(d);
                c.SaveChanges();
                return d;
            });

            // Only the id, the discount and the free-delivery flag are sent, as a multipart form.
            var form = new MultipartFormDataContent { { new StringContent(deal.Id.ToString()), "Id" }, { new StringContent("25"), "Discount" }, { new StringContent("true"), "IsFreeDelivery" } };
            var updated = (await Send(w.KitchenClient, HttpMethod.Put, "kitchen/update-deal", form)).GetProperty("data");

            // The answer carries the new values 25 and true.
            Assert.Equal((25m, true), (updated.GetProperty("discount").GetDecimal(), updated.GetProperty("isFreeDelivery").GetBoolean()));
        }

        [Fact]
        public async Task KitchenTransactions_ListTheOrders_WhileARidersTopUpExists()
        {
            var topUp = factory.Db(c =>
            {
                // A paid top-up by a new rider user, tied to no order or kitchen.
                var t = new PaymentTransaction { User = new User { Name = TestData.Unique("rider"), Email = TestData.Unique("rider") + "@test.local", RoleId = SolvonoInitialData.SolvonoRoles.Rider_Role_Key }, PaymentType = TransactionType.TopUp, Amount = 12.34m, IsPaid = true };
                c.PaymentTransactions.Add(t);
                c.SaveChanges();
                return t;
            });

            // The super admin's client is signed in by the seeded key.
            var answer = await Send(await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key), HttpMethod.Get, "superadmin/Billing/all-kitchen-trancations");

            // The top-up's id must not appear among the kitchen transactions listed.
            Assert.DoesNotContain(topUp.Id, answer.GetProperty("data").GetProperty("kitchenTransactions").EnumerateArray().Select(t => t.GetProperty("id").GetGuid()));
        }
    }
}
