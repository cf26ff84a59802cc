using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Solvono.Infrastructure.Data;

namespace Solvono.Tests
{
    // The program's own start against the PostgreSQL that .ci/run starts, on a database of its own
    // that is dropped first, so that every run begins empty.
    public class SolvonoFactory : WebApplicationFactory<Program>
    {
        // SOLVONO_TEST_DB lets several checkouts test side by side
        public static readonly string ConnectionString = $"Host=127.0.0.1;Port=5432;Database={Environment.GetEnvironmentVariable("SOLVONO_TEST_DB") ?? "solvono_test"};Username=solvono;Password=solvono";

        public SolvonoFactory()
        {
            Environment.SetEnvironmentVariable("ConnectionStrings__DefaultConnection", ConnectionString);
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            using var context = new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>().UseNpgsql(ConnectionString).Options);
            context.Database.EnsureDeleted();
        }
    }

    [CollectionDefinition(Name)]
    public class SolvonoCollection : ICollectionFixture<SolvonoFactory>
    {
        public const string Name = "Solvono";
    }
}
