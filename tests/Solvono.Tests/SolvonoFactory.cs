using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Solvono.Business.Abstract.JwtToken;
using Solvono.Infrastructure.Data;

namespace Solvono.Tests
{
    // The program's own start against the PostgreSQL that .ci/run starts, on a database of its own
    // that is dropped first, so that every run begins empty.
    public class SolvonoFactory : WebApplicationFactory<Program>
    {
        // SOLVONO_TEST_DB lets several checkouts test side by side
        public static readonly string ConnectionString = $"Host=127.0.0.1;Port=5432;Database={Environment.GetEnvironmentVariable("SOLVONO_TEST_DB") ?? "solvono_test"};Username=solvono;Password=solvono";

        /// <summary>
        /// Runs once per collection, before the program starts.
        /// </summary>
        public SolvonoFactory()
        {
            // Set before the host is built, so the program reads this connection string instead of
            // its own.
            Environment.SetEnvironmentVariable("ConnectionStrings__DefaultConnection", ConnectionString);
            // A process-wide switch; it has to be set before Npgsql first maps a DateTime.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            using var context = new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>().UseNpgsql(ConnectionString).Options);
            // Dropping the database lets the program's start build it afresh, as StartTests
            // expects.
            context.Database.EnsureDeleted();
        }

        // Rows read or written in a scope of the program's own
        public T Db<T>(Func<ApplicationDbContext, T> work)
        {
            // The scope is disposed when work returns, so work must return loaded values; a
            // deferred query would run against a disposed context.
            using var scope = Services.CreateScope();
            return work(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
        }

        // A client signed in as the user (their email verified, as the app routes require), with the token JwtToken writes
        public async Task<HttpClient> ClientFor(Guid userId)
        {
            using var scope = Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            // Throws when there is no such user.
            var user = await context.Users.SingleAsync(u => u.Id == userId);
            // Saved before the token is made, so the routes see the user as verified.
            user.Is_EmailOtpVerified = true;
            await context.SaveChangesAsync();
            var client = CreateClient();
            // The token comes from the program's own IJwtToken, so the routes accept it as one
            // they issued.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await scope.ServiceProvider.GetRequiredService<IJwtToken>().GenerateToken(user, default));
            return client;
        }

        // The answer's JSON, whatever the HTTP status; a body that is no HttpContent goes as JSON
        public static async Task<JsonElement> Send(HttpClient client, HttpMethod method, string url, object body = null)
        {
            // HttpContent, such as a form, goes as it is. A null body sends no content.
            var response = await client.SendAsync(new HttpRequestMessage(method, url) { Content = body as HttpContent ?? (body is null ? null : JsonContent.Create(body)) });
            // Cloned so the element stays valid after the JsonDocument. A body that is not JSON
            // throws here.
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.Clone();
        }
    }

    /// <summary>
    /// All classes in this collection share one factory, and so one database. xUnit runs their
    /// tests one after another.
    /// </summary>
    [CollectionDefinition(Name)]
    public class SolvonoCollection : ICollectionFixture<SolvonoFactory>
    {
        public const string Name = "Solvono";
    }
}
