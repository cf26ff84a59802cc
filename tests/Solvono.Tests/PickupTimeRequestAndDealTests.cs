using System.Text.Json;
using FirebaseAdmin.Messaging;
using static Solvono.Shared.Enums.GlobalEnums;
using static Solvono.Tests.CustomerOrderFlowTests;
using static Solvono.Tests.SolvonoFactory;

namespace Solvono.Tests
{
    // A pickup order in the customer's order list, the time request's id in the customer's push, and a deal's dates and image (issue 22)
    [Collection(SolvonoCollection.Name)]
    public class PickupTimeRequestAndDealTests(SolvonoFactory factory)
    {
        private static JsonElement Rows(JsonElement answer) => answer.GetProperty("data").GetProperty("responseData");

        [Fact]
        public async Task PickupOrder_Cancelled_IsListedUnderCancelled()
        {
            var w = await new CustomerOrderFlowTests(factory).MakeWorldAsync();
            await Send(w.KitchenClient, HttpMethod.Put, "kitchen/update-delivery-type?deliveryType=Both");
            var orderId = (await OrderAsync(w, OrderDeliverBy.CustomerPickup, w.Food.SizeVariants.First())).GetProperty("data").GetProperty("orderId").GetGuid();
            Assert.Equal("Order cancelled successfully", Message(await Send(w.CustomerClient, HttpMethod.Put, "customer/cancel-order", new { OrderId = orderId, CancelReason = "changed my mind" })));

            var order = Assert.Single(Rows(await Send(w.CustomerClient, HttpMethod.Get, "customer/orders-kitchens?status=Cancelled&PageNumber=1&PageSize=10")).EnumerateArray());
            Assert.Equal(orderId, order.GetProperty("orderId").GetGuid());
        }

        [Fact]
        public async Task TimeRequest_TheCustomerAcceptsItWithTheIdFromThePush()
        {
            var w = await new CustomerOrderFlowTests(factory).MakeWorldAsync();
            var deviceToken = TestData.Unique("customer-device");
            factory.Db(c => { var customer = c.Customers.Single(cu => cu.Id == w.Customer.Id); customer.DeviceToken = deviceToken; c.Users.Single(u => u.Id == customer.UserId).Send_Push = true; return c.SaveChanges(); });
            var orderId = (await OrderAsync(w, OrderDeliverBy.Kitchen, w.Food.SizeVariants.First())).GetProperty("data").GetProperty("orderId").GetGuid();

            await Send(w.KitchenClient, HttpMethod.Post, "kitchen/create-order-time-request", new { OrderId = orderId, RquestTime = 15, Reason = "busy" });
            var push = JsonDocument.Parse(FirebaseMessaging.SentMessages.Single(m => m.Message.Token == deviceToken).Message.Data["Order"]).RootElement;

            Assert.Equal(orderId.ToString(), push.GetProperty("orderId").GetString());
            Assert.Equal("Time request accepted", Message(await Send(w.CustomerClient, HttpMethod.Put, $"customer/order-time-request-accept?OrderTimeRequestId={push.GetProperty("orderTimeRequestId").GetString()}")));
        }

        [Fact]
        public async Task AddDeal_AnswersItsDatesInTheKitchensTimeZoneAndItsImage_AndAllDealsTheDates()
        {
            var kitchen = factory.Db(c => { var k = TestData.AddKitchen(c); k.User.TimeZone = "Asia/Karachi"; c.SaveChanges(); return k; });
            var client = await factory.ClientFor(kitchen.UserId);
            var variantId = factory.Db(c => TestData.AddFood(c, kitchen, TestData.Unique("rice"), 4)).SizeVariants.First().Id;
            var (from, to) = (DateTime.UtcNow.Date.AddDays(1).AddHours(10), DateTime.UtcNow.Date.AddDays(3).AddHours(22));
            var form = new MultipartFormDataContent { { new ByteArrayContent("deal photo"u8.ToArray()), "Image", "deal.png" } };
            foreach (var (name, value) in new[] { ("Name", TestData.Unique("deal")), ("From", from.ToString("s")), ("To", to.ToString("s")), ("DiscountType", "0"), ("ItemAvailability", "0"), ("IsActive", "true"), ("FoodSizeVariantIds", variantId.ToString()) })
                form.Add(new StringContent(value), name);

            var deal = (await Send(client, HttpMethod.Post, "kitchen/add-deal", form)).GetProperty("data");
            var listed = Assert.Single(Rows(await Send(client, HttpMethod.Get, "kitchen/all-deals?dealStatusType=Upcoming&PageNumber=1&PageSize=10")).EnumerateArray());

            Assert.Equal((from, to), (deal.GetProperty("startDateTime").GetDateTime(), deal.GetProperty("endDateTime").GetDateTime()));
            Assert.Equal("deal photo"u8.ToArray(), await new HttpClient().GetByteArrayAsync(deal.GetProperty("imagePath").GetString()));
            Assert.Equal((from, to), (listed.GetProperty("startDateTime").GetDateTime(), listed.GetProperty("endDateTime").GetDateTime()));
        }
    }
}
