using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Data;
using Solvono.Shared.Constants;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    // The super admin's jobs over HTTP, as the admin panel calls them
    [Collection(SolvonoCollection.Name)]
    public class SuperAdminJobsTests(SolvonoFactory factory)
    {
        private async Task<HttpClient> ClientFor(Guid userId)
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var user = await context.Users.SingleAsync(u => u.Id == userId);
            var token = await scope.ServiceProvider.GetRequiredService<IJwtToken>().GenerateToken(user, default);
            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return client;
        }

        private Task<HttpClient> AdminClient() => ClientFor(SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Key);

        private static async Task<JsonElement> Call(HttpClient client, HttpMethod method, string url, object body = null)
        {
            var request = new HttpRequestMessage(method, url);
            if (body is HttpContent content) request.Content = content;
            else if (body != null) request.Content = JsonContent.Create(body);
            var response = await client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "solvono-admin-routes.txt"),
                $"{method} {url} {(body is HttpContent ? "(form)" : JsonSerializer.Serialize(body))} -> HTTP {(int)response.StatusCode} {(text.Length > 300 ? text[..300] : text)}\n");
            Assert.True(response.IsSuccessStatusCode, $"{method} {url}: HTTP {(int)response.StatusCode} {text}");
            return JsonDocument.Parse(text).RootElement.Clone();
        }

        private static int Status(JsonElement answer) => answer.GetProperty("status").GetInt32();

        [Fact]
        public async Task Walk()
        {
            var admin = await AdminClient();
            var faq = await Call(admin, HttpMethod.Post, "/superadmin/faq/add", new { question = TestData.Unique("q"), answer = "a" });
            Assert.Equal(200, Status(faq));
            await Call(admin, HttpMethod.Get, "/superadmin/faq/all");
            await Call(admin, HttpMethod.Get, "/superadmin/tax/all?PageNumber=1&PageSize=10");
            await Call(admin, HttpMethod.Get, "/superadmin/geofencing/all?PageNumber=1&PageSize=10");
            await Call(admin, HttpMethod.Get, "/superadmin/geofencing/default-commissions");
            await Call(admin, HttpMethod.Get, "/superadmin/geofencing/delivery-charges");
            await Call(admin, HttpMethod.Get, "/superadmin/dashboard/kpis?FilterBy=CurrentMonth");
            await Call(admin, HttpMethod.Get, "/superadmin/dashboard/transactions?FilterBy=CurrentMonth");
            await Call(admin, HttpMethod.Get, "/superadmin/dashboard/visitors?FilterBy=CurrentMonth");
            await Call(admin, HttpMethod.Get, "/superadmin/reports/all?FilterBy=ThisMonth");
            await Call(admin, HttpMethod.Get, "/superadmin/AdminNotifications/all?FilterBy=Today");
            await Call(admin, HttpMethod.Get, "/superadmin/admin/me");
            await Call(admin, HttpMethod.Get, "/superadmin/role/all?PageNumber=1&PageSize=10");
            await Call(admin, HttpMethod.Get, "/superadmin/role/access");
            await Call(admin, HttpMethod.Get, "/superadmin/role/roleddl");
            await Call(admin, HttpMethod.Get, "/superadmin/users/all?PageNumber=1&PageSize=10");
            await Call(admin, HttpMethod.Get, "/superadmin/banner/all?PageNumber=1&PageSize=10");
            await Call(admin, HttpMethod.Get, "/superadmin/Billing/all");
            await Call(admin, HttpMethod.Get, "/superadmin/Billing/all-kitchen-trancations");
            await Call(admin, HttpMethod.Get, "/superadmin/Promotion/all?PageNumber=1&PageSize=10");
            await Call(admin, HttpMethod.Get, "/superadmin/Refund/all?PageNumber=1&PageSize=10");
            await Call(admin, HttpMethod.Get, "/superadmin/Refund/all-kitchens");
        }
    }
}
