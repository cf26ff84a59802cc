/*
 * Checks the repositories directly against the database. Each test resolves the repository and the
 * ApplicationDbContext from one scope of the shared factory, so rows saved through the context are
 * seen by the repository under test. Each test seeds its own kitchen, foods, banners or users with
 * unique names from TestData. It then checks paging, counts, filtered lookups, deletes, the public
 * listings, order tracking and the next SolvonoNumber.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Abstract.Generic;
using Solvono.Shared.Models.Pagination;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    /// <summary>
    /// Placed in the same xUnit collection as the HTTP tests, so it shares their factory and
    /// database and does not run in parallel with them.
    /// </summary>
    [Collection(SolvonoCollection.Name)]
    public class RepositoryTests(SolvonoFactory factory)
    {
        /// <summary>
        /// Resolves from the given scope, so a test's context and repositories are the scoped
        /// instances of that one scope.
        /// </summary>
        private T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

        [Fact]
        public async Task Categories_ArePagedCountedAndMarkedAsTheOwnersOwn()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var kitchen = TestData.AddKitchen(context);
            // Five categories a minute apart, c0 to c4, so ordering by CreatedAt gives a fixed
            // order.
            for (int i = 0; i < 5; i++)
            {
                context.Categories.Add(new Category { KitchenId = kitchen.Id, Name = $"c{i}", CreatedAt = DateTime.UtcNow.AddMinutes(i) });
            }
            await context.SaveChangesAsync();

            // Page 2 of size 2 skips c0 and c1 and takes c2 and c3, while the total counts all 5
            // matches; passing the kitchen owner's UserId is what marks each item CreatedByMe.
            var (items, total) = await Get<ICategoryRepository>(scope).GetAllCategoriesWithCountAsync(
                kitchen.UserId, c => c.KitchenId == kitchen.Id, q => q.OrderBy(c => c.CreatedAt), pageNumber: 2, pageSize: 2);

            Assert.Equal(5, total);
            Assert.Equal(new[] { "c2", "c3" }, items.Select(i => i.Name));
            Assert.All(items, i => Assert.True(i.CreatedByMe));
        }

        [Fact]
        public async Task GenericRepository_FindsByIdUnderAFilter_AndDeletesOnlyWhatMatches()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var kitchen = TestData.AddKitchen(context);
            var repository = Get<IGenericRepository<Keyword>>(scope);
            var keep = new Keyword { KitchenId = kitchen.Id, Name = "keep" };
            var drop = new Keyword { KitchenId = kitchen.Id, Name = "drop" };
            // Both keywords get their Ids once saved, and keep.Id is then used for the lookups.
            await repository.AddRangeAsync([keep, drop]);
            await repository.SaveChangesAsync();

            Assert.NotNull(await repository.GetByIdAsync(keep.Id));
            // A filter that the row fails makes GetByIdAsync return null even though the Id
            // exists.
            Assert.Null(await repository.GetByIdAsync(keep.Id, k => k.Name == "drop"));

            // Only rows matching both the kitchen and the name are removed, and the delete takes
            // effect on SaveChangesAsync.
            await repository.DeleteRangeAsync(k => k.KitchenId == kitchen.Id && k.Name == "drop");
            await repository.SaveChangesAsync();

            // Read back through the context only keep remains, and GetCountAsync with the same
            // kitchen filter agrees with a count of 1.
            Assert.Equal(new[] { "keep" }, await context.Keywords.Where(k => k.KitchenId == kitchen.Id).Select(k => k.Name).ToListAsync());
            Assert.Equal(1, await repository.GetCountAsync(k => k.KitchenId == kitchen.Id));
        }

        [Fact]
        public async Task PublicBanners_LeaveOutDeletedOnes_AndTheDashboardShowsOnlyCurrentOnes()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var title = TestData.Unique("banner");
            var now = DateTime.UtcNow;
            // Three banners under one unique title prefix: live is active and now inside its
            // dates, gone is deleted, and over is active but ended two days ago.
            context.Banners.AddRange(
                new Banner { Title = title + "-live", Status = Status.Active, StartDate = now.AddDays(-1), EndDate = now.AddDays(1), UserId = Solvono.Shared.Constants.SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key },
                new Banner { Title = title + "-gone", Status = Status.Deleted, StartDate = now.AddDays(-1), EndDate = now.AddDays(1), UserId = Solvono.Shared.Constants.SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key },
                new Banner { Title = title + "-over", Status = Status.Active, StartDate = now.AddDays(-3), EndDate = now.AddDays(-2), UserId = Solvono.Shared.Constants.SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key });
            await context.SaveChangesAsync();
            var repository = Get<IPublicRepository>(scope);

            // The predicate keeps the listing to this test's banners, and the count is not
            // checked.
            var (banners, _) = await repository.GetBannersAsync(b => b.Title.StartsWith(title), null, new PaginationFilter(1, 10));
            var dashboard = await repository.GetDasboardBannersAsync();

            // The paged list leaves out only the deleted banner, so live and over remain, compared
            // after sorting by title.
            Assert.Equal(new[] { title + "-live", title + "-over" }, banners.Select(b => b.Title).Order());
            // The dashboard also holds other tests' banners, so only this prefix is checked: live
            // is in, and gone and over are not.
            Assert.Contains(dashboard, b => b.Title == title + "-live");
            Assert.DoesNotContain(dashboard, b => b.Title.StartsWith(title) && b.Title != title + "-live");
        }

        [Fact]
        public async Task PublicFoodSearch_MatchesTheKeyword_LeavesOutOfStockFoodsOut_AndTracksOrdersByInvoice()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            var kitchen = TestData.AddKitchen(context);
            var word = TestData.Unique("paneer");
            // Both foods contain the unique word, and the second one is out of stock.
            TestData.AddFood(context, kitchen, word + " tikka", 7.5m);
            TestData.AddFood(context, kitchen, word + " masala", 9m, outOfStock: true);
            var repository = Get<IPublicRepository>(scope);

            // The keyword is upper-cased, so a match shows the search ignores case; the
            // out-of-stock food is left out, giving a total of 1 and the tikka at 7.5.
            var (foods, total) = await repository.FindFoodsAsync(new FindFoodDto { Keyword = word.ToUpper(), filter = new PaginationFilter(1, 10) }, new PaginationFilter(1, 10));

            Assert.Equal(1, total);
            Assert.Equal(7.5m, foods.Single().Price);
            Assert.Equal(kitchen.Name, foods.Single().KitchenName);

            var customerUser = new User { Name = "c", Email = TestData.Unique("c") + "@test.local", RoleId = Solvono.Shared.Constants.SolvonoInitialData.SolvonoRoles.Customer_Role_Key, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            var invoice = TestData.Unique("INV");
            // The customer and its user are new objects in the order's graph, so they are saved
            // together with the order.
            context.Orders.Add(new Order { Kitchen = kitchen, Customer = new Customer { User = customerUser }, InvoiceNo = invoice, Status = OrderStatus.Preparing, GrandTotal = 20, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow });
            await context.SaveChangesAsync();

            // The order is found by its invoice number, with its status and kitchen name; an
            // invoice that was never saved gives null.
            var tracked = await repository.GetTrackOrderAsync(invoice);
            Assert.Equal(OrderStatus.Preparing, tracked.Status);
            Assert.Equal(kitchen.Name, tracked.KitchenName);
            Assert.Null(await repository.GetTrackOrderAsync(TestData.Unique("INV")));
        }

        [Fact]
        public async Task SolvonoNumbers_FollowTheLastOneGiven()
        {
            using var scope = factory.Services.CreateScope();
            var context = Get<ApplicationDbContext>(scope);
            // CreatedAt fifty years ahead makes this user newer than any other row, so SOL-41006
            // is the number the repository continues from.
            context.Users.Add(new User { Name = "n", Email = TestData.Unique("n") + "@test.local", SolvonoNumber = "SOL-41006", RoleId = Solvono.Shared.Constants.SolvonoInitialData.SolvonoRoles.Customer_Role_Key, CreatedAt = DateTime.UtcNow.AddYears(50), UpdatedAt = DateTime.UtcNow });
            await context.SaveChangesAsync();

            // The numeric part goes up by one, so SOL-41006 is followed by SOL-41007.
            Assert.Equal("SOL-41007", await Get<IUserRepository>(scope).GetSolvonoNumber(default));
        }
    }
}
