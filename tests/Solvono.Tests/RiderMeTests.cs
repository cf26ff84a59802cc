using Solvono.DataObject.Entities;
using static Solvono.Shared.Enums.GlobalEnums;
using static Solvono.Tests.SolvonoFactory;

namespace Solvono.Tests
{
    // GET rider/me answers what the rider's own rows hold (issue 22, item 2)
    [Collection(SolvonoCollection.Name)]
    public class RiderMeTests(SolvonoFactory factory)
    {
        [Fact]
        public async Task RiderMe_AnswersTheAddress_Images_Papers_Flags_CreationDate_WalletAndRatingTheRiderHas()
        {
            var rider = factory.Db(c =>
            {
                var r = RiderServiceTests.AddRider(c, balance: 12.5m);
                (r.Image, r.Front, r.Back, r.FoodHandlersPermit, r.SocialSecurityNumber, r.InsuranceCard, r.IsInsuredBy, r.Is_Online, r.DeviceToken)
                    = ("riders/me.png", "riders/front.png", "riders/back.png", "FHP-7", "SSN-7", "INS-7", "Acme Cover", true, "device-token-7");
                (r.User.Send_Email, r.User.Send_SMS, r.User.Send_Push) = (true, true, true);
                var order = RiderServiceTests.AddOrder(c, TestData.AddKitchen(c), r.Id, OrderStatus.Completed);
                c.CustomerRiderReviews.Add(new CustomerRiderReview { CustomerId = order.CustomerId, OrderId = order.Id, RiderId = r.Id, Rating = Rating.Four, CreatedAt = DateTime.UtcNow });
                c.SaveChanges();
                return r;
            });
            var client = await factory.ClientFor(rider.UserId);
            await Send(client, HttpMethod.Put, "rider/addresses", new { Address1 = "Flat 3", PostCode = "HB2 7QT" });

            var me = (await Send(client, HttpMethod.Get, "rider/me")).GetProperty("data");

            Assert.Equal(("Flat 3", "HB2 7QT", DateTime.UtcNow.Date), (me.GetProperty("Address1").GetString(), me.GetProperty("PostCode").GetString(), me.GetProperty("CreatedAt").GetDateTime().Date));
            Assert.All(new[] { ("Image", "me.png"), ("Front", "front.png"), ("Back", "back.png") }, p => Assert.Contains(p.Item2, me.GetProperty(p.Item1).GetString()));
            Assert.Equal(("FHP-7", "SSN-7", "INS-7", "Acme Cover", "device-token-7"), (me.GetProperty("FoodHandlersPermit").GetString(), me.GetProperty("SocialSecurityNumber").GetString(),
                me.GetProperty("InsuranceCard").GetString(), me.GetProperty("IsInsuredBy").GetString(), me.GetProperty("DeviceToken").GetString()));
            Assert.Equal((true, true, true, true), (me.GetProperty("Is_Online").GetBoolean(), me.GetProperty("Send_Email").GetBoolean(), me.GetProperty("Send_SMS").GetBoolean(), me.GetProperty("Send_Push").GetBoolean()));
            Assert.Equal((12.5m, 4m, 1, 1), (me.GetProperty("WalletBalance").GetDecimal(), me.GetProperty("Rating").GetDecimal(), me.GetProperty("totalRatingCount").GetInt32(), me.GetProperty("RatingStars").GetProperty("totalFour").GetInt32()));
        }
    }
}
