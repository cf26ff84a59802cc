/*
 * Checks that starting the test host builds the database and seeds it. The first request starts
 * the host and must answer 404 on the root path. A fresh scope's context is then read to find five
 * role names, sixteen modules, the super admin user with its role and a wallet, and one default
 * commission row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Solvono.Infrastructure.Data;
using Solvono.Shared.Constants;

namespace Solvono.Tests
{
    [Collection(SolvonoCollection.Name)]
    public class StartTests(SolvonoFactory factory)
    {
        [Fact]
        public async Task Start_CreatesSchemaAndSeedsRolesModulesAndSuperAdmin()
        {
            // Creating the client starts the host, so seeding has run before the database is read
            // below.
            var client = factory.CreateClient();
            var response = await client.GetAsync("/");
            Assert.Equal(System.Net.HttpStatusCode.NotFound, response.StatusCode);

            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();

            var roles = await context.Roles.Select(r => r.Name).ToListAsync();
            // Order() sorts the names because the query sets no order, and the expected array is
            // written in that sorted order.
            Assert.Equal(new[] { "Customers", "Kitchen", "Rider", "Sub-Admin", "SuperAdmin" }, roles.Order().ToArray());
            Assert.Equal(16, await context.Modules.CountAsync());

            var admin = await context.Users.Include(u => u.Role).Include(u => u.Wallet)
                .SingleAsync(u => u.Id == SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);
            Assert.Equal("SuperAdmin", admin.Role.Name);
            Assert.Equal(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Email, admin.Email);
            Assert.NotNull(admin.Wallet);
            Assert.Equal(1, await context.DefaultCommissions.CountAsync());
        }
    }
}
