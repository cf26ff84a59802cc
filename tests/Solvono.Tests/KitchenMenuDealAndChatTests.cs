/*
 * Drives kitchen, customer and super-admin endpoints through authenticated HTTP clients from the
 * shared SolvonoFactory. Each test seeds rows directly through factory.Db, calls the API, then
 * checks both the JSON envelope and the stored rows. Helpers build a kitchen with its owner's
 * client, a fresh active user for a given role, and an order delivered to the customer's address
 * whose customer can be reused for a second order. Responses are read as JsonElement, with page
 * rows under data.responseData. Names, emails and invoice numbers come from TestData.Unique, so
 * they don't clash between tests sharing the collection's database.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Shared.Constants;
using static Solvono.Shared.Enums.GlobalEnums;
using static Solvono.Tests.SolvonoFactory;

namespace Solvono.Tests
{
    // Kitchen menu, deals, chat and time ranges, customer lists and admin grids over HTTP as the apps call them
    [Collection(SolvonoCollection.Name)]
    public class KitchenMenuDealAndChatTests(SolvonoFactory factory)
    {
        /// <summary>
        /// Seeds a kitchen with its owner user and returns a client authenticated as that owner, so
        /// kitchen routes act for this kitchen.
        /// </summary>
        private async Task<(HttpClient client, Kitchen kitchen)> KitchenAsync()
        {
            var kitchen = factory.Db(c => TestData.AddKitchen(c));
            return (await factory.ClientFor(kitchen.UserId), kitchen);
        }

        /// <summary>
        /// Builds an unsaved user with a unique name and email, active status and UTC time zone. It
        /// is stored only when the graph it is attached to is added and saved.
        /// </summary>
        private static User NewUser(Guid roleId) => new() { Name = TestData.Unique("user"), Email = TestData.Unique("user") + "@test.local", RoleId = roleId, Status = UserStatus.Active, TimeZone = "UTC" };

        // A new customer's order at the kitchen, delivered to the customer's address
        private Order AddOrder(ApplicationDbContext context, Kitchen kitchen, OrderStatus status, Customer customer = null)
        {
            // With no customer passed, a new one is built with a Customer-role user and a single
            // address, so First() on the next line finds an address. A customer that is passed in
            // must already hold at least one address, or First() throws.
            customer ??= new Customer { User = NewUser(SolvonoInitialData.SolvonoRoles.Customer_Role_Key), CustomerAddresses = [new CustomerAddress { Address = "home", LongitudeLatitude = "51.5,-0.12" }] };
            // The order points at the customer's first address and gets a unique invoice number.
            // CreatedAt and UpdatedAt start at now, and tests change them afterwards when order
            // matters.
            var order = new Order { KitchenId = kitchen.Id, Customer = customer, CustomerAddress = customer.CustomerAddresses.First(), Status = status, InvoiceNo = TestData.Unique("inv"), CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            context.Orders.Add(order);
            // Saving here lets callers read order.Id, order.CustomerId and the customer's user id
            // straight away.
            context.SaveChanges();
            return order;
        }

        /// <summary>
        /// Paged list endpoints wrap their rows as data.responseData. A missing property makes
        /// GetProperty throw, which fails the test.
        /// </summary>
        private static JsonElement Rows(JsonElement answer) => answer.GetProperty("data").GetProperty("responseData");

        [Fact]
        public async Task UpdateKitchenTimings_StoresTheDayAndHoursSent()
        {
            var (client, kitchen) = await KitchenAsync();

            // The body is a JSON array of day entries. Times are sent as hh:mm:ss strings and are
            // expected back as TimeSpan columns.
            var answer = await Send(client, HttpMethod.Put, "kitchen/update-kitchen-timings", new[] { new { DayOfWeek = DayOfWeek.Monday, OpeningTime = "09:00:00", ClosingTime = "17:30:00", Status = true } });

            Assert.Equal(200, answer.GetProperty("status").GetInt32());
            // Single also proves that one entry makes exactly one KitchenTimings row for this
            // kitchen.
            var timing = factory.Db(c => c.KitchenTimings.Single(t => t.KitchenId == kitchen.Id));
            Assert.Equal((DayOfWeek.Monday, new TimeSpan(9, 0, 0), new TimeSpan(17, 30, 0), true), (timing.DayOfWeek, timing.OpeningTime, timing.ClosingTime, timing.Status));
        }

        [Fact]
        public async Task AddDealAndPromotion_KeepTheDiscountScheduleTitleAndDates_AndTheCustomerSeesTheDeal()
        {
            var (client, kitchen) = await KitchenAsync();
            // Adds a food priced 4 and takes its first size variant. That variant id links the
            // deal to the menu, and the 4 comes back as the deal food's amount.
            var variantId = factory.Db(c => TestData.AddFood(c, kitchen, TestData.Unique("rice"), 4)).SizeVariants.First().Id;
            // Both dates are UTC midnight, so From today and To two days later make the deal
            // ongoing now.
            var (today, dealName) = (DateTime.UtcNow.Date, TestData.Unique("deal"));
            var deal = new MultipartFormDataContent();
            // The deal is sent as multipart form fields, each a string, with enum values given as
            // their numbers. SheduleFrom and SheduleTo form the time-of-day window, and 23:59:59
            // is expected back unchanged.
            foreach (var (name, value) in new[] { ("Name", dealName), ("From", today.ToString("o")), ("To", today.AddDays(2).ToString("o")), ("DiscountType", "0"), ("ItemAvailability", "0"),
                ("FoodSizeVariantIds", variantId.ToString()), ("Discount", "15"), ("IsActive", "true"), ("IsFreeDelivery", "true"), ("SheduleFrom", "00:00:00"), ("SheduleTo", "23:59:59") })
                deal.Add(new StringContent(value), name);

            Assert.Equal(200, (await Send(client, HttpMethod.Post, "kitchen/add-deal", deal)).GetProperty("status").GetInt32());
            // The Ongoing filter must return exactly this deal, since the kitchen is new and has
            // no other deals.
            var ongoing = Assert.Single(Rows(await Send(client, HttpMethod.Get, "kitchen/all-deals?dealStatusType=Ongoing&PageNumber=1&PageSize=10")).EnumerateArray());
            Assert.Equal((15m, true, "23:59:59"), (ongoing.GetProperty("discount").GetDecimal(), ongoing.GetProperty("isFreeDelivery").GetBoolean(), ongoing.GetProperty("sheduleTo").GetString()));
            // Makes a customer by seeding a delivered order at this kitchen, then a client for
            // that customer's user. The customer side lists the kitchen's deals by KitchenId.
            var customer = await factory.ClientFor(factory.Db(c => AddOrder(c, kitchen, OrderStatus.Delivered)).Customer.UserId);
            var seen = Assert.Single(Rows(await Send(customer, HttpMethod.Get, $"customer/kitchen-deals?KitchenId={kitchen.Id}&PageNumber=1&PageSize=10")).EnumerateArray());
            Assert.Equal((dealName, 15m), (seen.GetProperty("name").GetString(), seen.GetProperty("discount").GetDecimal()));
            // Each deal food carries its size variant, and amount 4 is the price given to AddFood
            // above.
            Assert.Equal(4m, Assert.Single(seen.GetProperty("dealFoods").EnumerateArray()).GetProperty("fooditemSizevariants").GetProperty("amount").GetDecimal());

            var title = TestData.Unique("promo");
            // The promotion body is JSON. Its answer is not checked here; the stored row is
            // checked instead.
            await Send(client, HttpMethod.Post, "kitchen/add-promotion", new { Title = title, CodeName = "ten", Discount = 10, Is_Percentage = true, StartDate = today, EndDate = today.AddDays(5) });
            // Single holds because this kitchen has no other promotion.
            var promotion = factory.Db(c => c.Promotions.Single(p => p.KitchenId == kitchen.Id));
            Assert.Equal((title, today, today.AddDays(5)), (promotion.Title, promotion.StartDate, promotion.EndDate));
        }

        [Fact]
        public async Task AddDeal_AnswersItsDatesInTheKitchensTimeZoneAndItsImage_AndAllDealsTheDates()
        {
            // Sets the kitchen owner's time zone to Asia/Karachi before the client is made, and
            // deal times are compared in that setting.
            var kitchen = factory.Db(c => { var k = TestData.AddKitchen(c); k.User.TimeZone = "Asia/Karachi"; c.SaveChanges(); return k; });
            var client = await factory.ClientFor(kitchen.UserId);
            var variantId = factory.Db(c => TestData.AddFood(c, kitchen, TestData.Unique("rice"), 4)).SizeVariants.First().Id;
            // The window runs from tomorrow at 10:00 to three days on at 22:00. Both are after
            // now, so the deal is listed under Upcoming.
            var (from, to) = (DateTime.UtcNow.Date.AddDays(1).AddHours(10), DateTime.UtcNow.Date.AddDays(3).AddHours(22));
            // The image goes as a file part named Image with file name deal.png, and its bytes are
            // read back through imagePath.
            var form = new MultipartFormDataContent { { new ByteArrayContent("deal photo"u8.ToArray()), "Image", "deal.png" } };
            // The "s" format carries no offset. The test expects both add-deal and all-deals to
            // answer these same wall-clock times.
            foreach (var (name, value) in new[] { ("Name", TestData.Unique("deal")), ("From", from.ToString("s")), ("To", to.ToString("s")), ("DiscountType", "0"), ("ItemAvailability", "0"), ("IsActive", "true"), ("FoodSizeVariantIds", variantId.ToString()) })
                form.Add(new StringContent(value), name);

            var deal = (await Send(client, HttpMethod.Post, "kitchen/add-deal", form)).GetProperty("data");
            var listed = Assert.Single(Rows(await Send(client, HttpMethod.Get, "kitchen/all-deals?dealStatusType=Upcoming&PageNumber=1&PageSize=10")).EnumerateArray());

            Assert.Equal((from, to), (deal.GetProperty("startDateTime").GetDateTime(), deal.GetProperty("endDateTime").GetDateTime()));
            // A plain HttpClient with no base address fetches imagePath, so the answer must be an
            // absolute URL serving the uploaded bytes.
            Assert.Equal("deal photo"u8.ToArray(), await new HttpClient().GetByteArrayAsync(deal.GetProperty("imagePath").GetString()));
            Assert.Equal((from, to), (listed.GetProperty("startDateTime").GetDateTime(), listed.GetProperty("endDateTime").GetDateTime()));
        }

        [Fact]
        public async Task CustomerNotifications_CarryTheMessageSeenFlagDateAndOrder()
        {
            // Seeds a kitchen and a delivered order in one context, keeping the order for its
            // customer and order ids.
            var order = factory.Db(c => AddOrder(c, TestData.AddKitchen(c), OrderStatus.Delivered));
            var sentAt = DateTime.UtcNow.AddHours(-1);
            // Adds a notification linked to both the customer and the order and already marked
            // read, dated one hour back.
            factory.Db(c => c.AppCustomerNotifications.Add(new AppCustomerNotification { CustomerId = order.CustomerId, OrderId = order.Id, Title = "Order", Details = "On its way", IsRead = true, CreatedAt = sentAt }).Context.SaveChanges());

            // Reads the list as the order's customer user. The list must hold only this
            // notification, since the customer is new.
            var row = Assert.Single(Rows(await Send(await factory.ClientFor(order.Customer.UserId), HttpMethod.Get, "customer/notificatons")).EnumerateArray());

            Assert.Equal(("On its way", true, order.Id), (row.GetProperty("details").GetString(), row.GetProperty("isRead").GetBoolean(), row.GetProperty("orderId").GetGuid()));
            // Compared within 1 ms rather than exactly, so a sub-millisecond difference after the
            // round trip doesn't fail the test.
            Assert.Equal(sentAt, row.GetProperty("createdAt").GetDateTime(), TimeSpan.FromMilliseconds(1));
        }

        [Fact]
        public async Task CustomerOrdersKitchens_ListTheOrdersIdNumberAndStatus_LastChangedFirst()
        {
            // Seeds two cancelled orders for one customer. The first order's UpdatedAt is moved
            // back a day, so it is older by last change even though it was created first.
            var (older, newer) = factory.Db(c =>
            {
                var kitchen = TestData.AddKitchen(c);
                var first = AddOrder(c, kitchen, OrderStatus.Cancelled);
                // Passing first.Customer reuses that customer and their address, so both orders
                // appear in one customer's list.
                var second = AddOrder(c, kitchen, OrderStatus.Cancelled, first.Customer);
                first.UpdatedAt = DateTime.UtcNow.AddDays(-1);
                c.SaveChanges();
                return (first, second);
            });

            // Projects each row to its id, invoice number and status. The status comes back as the
            // enum's name string.
            var rows = Rows(await Send(await factory.ClientFor(older.Customer.UserId), HttpMethod.Get, "customer/orders-kitchens?status=Cancelled&PageNumber=1&PageSize=10")).EnumerateArray()
                .Select(r => (r.GetProperty("orderId").GetGuid(), r.GetProperty("orderNumber").GetString(), r.GetProperty("status").GetString()));

            // The expected order is newer first, then older, which is descending by UpdatedAt. The
            // list for this new customer must hold exactly these two rows.
            Assert.Equal([(newer.Id, newer.InvoiceNo, OrderStatus.Cancelled.ToString()), (older.Id, older.InvoiceNo, OrderStatus.Cancelled.ToString())], rows);
        }

        [Fact]
        public async Task AllModulePermissions_CarryTheFlagsAndModuleName()
        {
            // Takes an existing module and gives a new role every permission flag on it.
            var (roleId, module) = factory.Db(c =>
            {
                var module = c.Modules.First();
                var role = new Role { Name = TestData.Unique("role"), IsActive = true };
                // CreatedAt is a year ahead. The row is looked up by role id with Single within
                // the first page of ten, so it must appear on that page.
                c.RoleModulePermissions.Add(new RoleModulePermission { Role = role, ModuleId = module.Id, Is_View = true, Is_Delete = true, Is_Block_UnBlock = true, Is_Accept_Reject = true, Is_Active_InActive = true, Is_Create_Update = true, IsVerify_UnVerify = true, CreatedAt = DateTime.UtcNow.AddYears(1) });
                c.SaveChanges();
                return (role.Id, module.Name);
            });

            // The permissions grid is read as the seeded super admin.
            var answer = await Send(await factory.ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key), HttpMethod.Get, "superadmin/role/getall-permissions?PageNumber=1&PageSize=10");

            var row = Rows(answer).EnumerateArray().Single(p => p.GetProperty("roleId").GetGuid() == roleId);
            Assert.Equal(module, row.GetProperty("moduleName").GetString());
            // Checks that each response flag is true. The response names differ in casing and
            // underscores from the entity's properties, so this fixes the response's field names.
            Assert.All(["isView", "isDelete", "isBlock_UnBlock", "isAccept_Reject", "isActive_InActive", "isCreate_Update", "isVerify_Unverify"], flag => Assert.True(row.GetProperty(flag).GetBoolean(), flag));
        }

        [Fact]
        public async Task AdminColumns_OfKitchensAndRiders_AnswerEveryColumnAsStored()
        {
            // Creates a super-admin user with stored kitchen and rider column choices, three
            // columns set on each and the rest left false.
            var adminId = factory.Db(c =>
            {
                var admin = NewUser(SolvonoInitialData.SolvonoRoles.SuperAdmin_Role_Key);
                c.KitchenColumns.Add(new KitchenColumn { UserId = admin.Id, Name = true, OwnerName = true, solvonoNumber = true });
                c.RiderColumns.Add(new RiderColumn { UserId = admin.Id, Name = true, Email = true, solvonoNumber = true });
                c.Users.Add(admin);
                c.SaveChanges();
                return admin.Id;
            });
            var admin = await factory.ClientFor(adminId);

            // Kitchen columns come back as an array holding one row for this admin, and unset
            // columns such as revenue read false.
            var kitchen = Assert.Single((await Send(admin, HttpMethod.Get, "superadmin/kitchen/columns")).GetProperty("data").EnumerateArray());
            Assert.Equal((true, true, true, false), (kitchen.GetProperty("kitchenName").GetBoolean(), kitchen.GetProperty("ownerName").GetBoolean(), kitchen.GetProperty("solvonoNum").GetBoolean(), kitchen.GetProperty("revenue").GetBoolean()));
            // The update sends only KitchenName and Revenue. The answer shows ownerName false, so
            // flags left out of the request are stored as false instead of keeping their earlier
            // value.
            var updated = (await Send(admin, HttpMethod.Put, "superadmin/kitchen/columns", new { KitchenName = true, Revenue = true })).GetProperty("data")[0];
            Assert.Equal((true, true, false), (updated.GetProperty("kitchenName").GetBoolean(), updated.GetProperty("revenue").GetBoolean(), updated.GetProperty("ownerName").GetBoolean()));
            // Rider columns come back as a single object under data, not as an array.
            var rider = (await Send(admin, HttpMethod.Get, "superadmin/rider/get-columns")).GetProperty("data");
            Assert.Equal((true, true, true, false), (rider.GetProperty("name").GetBoolean(), rider.GetProperty("email").GetBoolean(), rider.GetProperty("solvonoNum").GetBoolean(), rider.GetProperty("orders").GetBoolean()));
        }

        [Fact]
        public async Task KitchenChatUsers_ListANewChat_NotADeletedOne()
        {
            var (client, kitchen) = await KitchenAsync();
            // Seeds two customers with delivered orders at this kitchen. The second already has a
            // chat marked deleted.
            var (customer, gone) = factory.Db(c =>
            {
                var customers = new[] { AddOrder(c, kitchen, OrderStatus.Delivered).Customer, AddOrder(c, kitchen, OrderStatus.Delivered).Customer };
                // The chat's CustomerId takes the customer's user id, and the lookup further down
                // uses the user id the same way.
                c.KitchenCustomerChats.Add(new KitchenCustomerChat { KitchenId = kitchen.Id, CustomerId = customers[1].UserId, ChatDeleteFor = ChatDeleteFor.Deleted, CreatedAt = DateTime.UtcNow });
                c.SaveChanges();
                return (customers[0].User, customers[1].User);
            });

            // Starts a chat with the first customer by user id.
            Assert.Equal(200, (await Send(client, HttpMethod.Post, "kitchen/add-chat-user", new { ChatMode = UserChatMode.Customer, UserId = customer.Id })).GetProperty("status").GetInt32());
            // Chat users come back grouped as an array of arrays, which SelectMany flattens before
            // the names are compared.
            var chats = Rows(await Send(client, HttpMethod.Get, "kitchen/kitchen-chat-users?ChatMode=User&PageNumber=1&PageSize=10")).EnumerateArray().SelectMany(day => day.EnumerateArray());

            // Only the new chat is listed. The chat marked ChatDeleteFor.Deleted for the second
            // customer is left out.
            Assert.Equal([customer.Name], chats.Select(chat => chat.GetProperty("chatName").GetString()));

            // another kitchen can neither write into this kitchen's chat nor delete it
            var chatId = factory.Db(c => c.KitchenCustomerChats.Single(chat => chat.KitchenId == kitchen.Id && chat.CustomerId == customer.Id).Id);
            // Creates a second kitchen with its own client, used to reach the first kitchen's chat
            // by its id.
            var (other, _) = await KitchenAsync();
            // Posting a message into that chat by id is refused with envelope status 400.
            Assert.Equal(400, (await Send(other, HttpMethod.Post, "kitchen/add-chat-history", new { ChatMode = UserChatMode.Customer, KitcheChatId = chatId, Chatting = new[] { new { Mode = UserChatMode.User, Message = "hi" } } })).GetProperty("status").GetInt32());
            Assert.Equal(400, (await Send(other, HttpMethod.Delete, "kitchen/delete-chat-user", new { ChatIds = new[] { chatId }, UserType = UserChatMode.Customer })).GetProperty("status").GetInt32());
            // The chat row still exists and has no messages, so neither refused call changed
            // stored data.
            Assert.Equal((1, 0), factory.Db(c => (c.KitchenCustomerChats.Count(chat => chat.Id == chatId), c.KitchenCustomerChatHistories.Count(m => m.KitchenCustomerChatId == chatId))));
        }

        [Fact]
        public async Task DeleteChatMessages_OfCustomerAndRiderChats_DeletesTheGivenOnesOnly()
        {
            var (client, kitchen) = await KitchenAsync();
            var (customerMessages, riderMessages) = factory.Db(c =>
            {
                // Local builders for one message row of each chat kind, both with Mode User.
                KitchenCustomerChatHistory ToCustomer(string text) => new() { Message = text, Mode = UserChatMode.User, CreatedAt = DateTime.UtcNow };
                KitchenRiderChatHistory ToRider(string text) => new() { Message = text, Mode = UserChatMode.User, CreatedAt = DateTime.UtcNow };
                var customerChat = new KitchenCustomerChat { KitchenId = kitchen.Id, CustomerId = AddOrder(c, kitchen, OrderStatus.Delivered).Customer.UserId, CreatedAt = DateTime.UtcNow };
                var customerMessages = new[] { ToCustomer("hello"), ToCustomer("ready") };
                // Customer messages are tied to their chat by navigation, so saving them also
                // inserts the chat.
                foreach (var message in customerMessages) message.KitchenCustomerChat = customerChat;
                var riderMessages = new[] { ToRider("pick up"), ToRider("thanks") };
                // The rider chat gets a new rider user and carries its messages in
                // KitchenRiderChatHistories, so adding the chat inserts the user, the chat and the
                // messages.
                c.KitchenRiderChats.Add(new KitchenRiderChat { KitchenId = kitchen.Id, Rider = NewUser(SolvonoInitialData.SolvonoRoles.Rider_Role_Key), CreatedAt = DateTime.UtcNow, KitchenRiderChatHistories = riderMessages });
                c.KitchenCustomerChatHistories.AddRange(customerMessages);
                c.SaveChanges();
                // Ids are read after SaveChanges, so they hold the stored keys.
                return (customerMessages.Select(m => m.Id).ToArray(), riderMessages.Select(m => m.Id).ToArray());
            });

            // For each chat kind only the first message id is sent (ids[..1]), with UserType
            // naming the chat kind. Both calls must answer the same success message.
            foreach (var (mode, ids) in new[] { (UserChatMode.Customer, customerMessages), (UserChatMode.Rider, riderMessages) })
                Assert.Equal("Messages deleted successfully.", (await Send(client, HttpMethod.Delete, "kitchen/delete-chat-messages", new { MessagesIds = ids[..1], UserType = mode })).GetProperty("message").GetString());

            // Only the second customer message remains, so the delete removed exactly the ids
            // given and nothing else in that chat.
            Assert.Equal([customerMessages[1]], factory.Db(c => c.KitchenCustomerChatHistories.Where(m => customerMessages.Contains(m.Id)).Select(m => m.Id).ToList()));
            Assert.Equal([riderMessages[1]], factory.Db(c => c.KitchenRiderChatHistories.Where(m => riderMessages.Contains(m.Id)).Select(m => m.Id).ToList()));
        }

        [Fact]
        public async Task PopularFoodItems_Today_HoldTheFoodsDeliveredToday()
        {
            var (client, kitchen) = await KitchenAsync();
            // Adds a food priced 6 and a delivered order created now that holds three of it.
            var food = factory.Db(c =>
            {
                var food = TestData.AddFood(c, kitchen, TestData.Unique("soup"), 6);
                var order = AddOrder(c, kitchen, OrderStatus.Delivered);
                // The order line names the food, its first size variant and quantity 3, which the
                // report answers as orderedQuantity.
                c.OrderFoodItems.Add(new OrderFoodItems { OrderId = order.Id, FoodItemId = food.Id, SizeVariantId = food.SizeVariants.First().Id, FoodItemName = food.Name, Quantity = 3 });
                c.SaveChanges();
                return food;
            });

            // The Today filter covers the order created at UtcNow. The kitchen is new, so the only
            // row is this food.
            var row = Assert.Single(Rows(await Send(client, HttpMethod.Get, "kitchen/popular-food-items?dateRangeFilter=Today&PageNumber=1&PageSize=10")).EnumerateArray());

            Assert.Equal((food.Id, 3), (row.GetProperty("id").GetGuid(), row.GetProperty("orderedQuantity").GetInt32()));
        }

        [Fact]
        public async Task DeleteSizeVariant_OneOfTwo_IsDeleted_TheLastIsKept()
        {
            var (client, kitchen) = await KitchenAsync();
            // Adds a food with its default variant priced 5, plus a second Large variant priced 8.
            var (regular, large) = factory.Db(c =>
            {
                var food = TestData.AddFood(c, kitchen, TestData.Unique("curry"), 5);
                var large = new SizeVariant { FoodItemId = food.Id, Name = "Large", Amount = 8 };
                c.SizeVariants.Add(large);
                c.SaveChanges();
                return (food.SizeVariants.First().Id, large.Id);
            });

            // Deleting one of the two variants succeeds.
            Assert.Equal(200, (await Send(client, HttpMethod.Delete, $"food/size-variant?Id={large}")).GetProperty("status").GetInt32());
            // Deleting the remaining variant is refused, so a food keeps at least one size
            // variant.
            Assert.Equal(400, (await Send(client, HttpMethod.Delete, $"food/size-variant?Id={regular}")).GetProperty("status").GetInt32());
            // Only the regular variant is still stored.
            Assert.Equal([regular], factory.Db(c => c.SizeVariants.Where(v => v.Id == regular || v.Id == large).Select(v => v.Id).ToList()));
        }
    }
}
