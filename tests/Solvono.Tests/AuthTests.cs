/*
 * Drives the authentication endpoints end to end through an in-process client from the shared
 * factory: customer sign-up, email verification with a token read back from the mail folder,
 * approval, login, refresh, password change and logout, then admin login, kitchen and rider
 * sign-up with files, SMS codes, password reset mail and Apple and Google sign-in. Replies are
 * read as JSON and checked by their "status" field rather than the HTTP code. Each test makes its
 * own addresses with TestData.Unique, so tests sharing one database and mail folder don't pick up
 * each other's users or mails.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Solvono.Infrastructure.Data;
using Solvono.Shared.Constants;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    /// <summary>
    /// Joins the named xUnit collection, whose classes don't run in parallel with each other; the
    /// factory comes in through the constructor.
    /// </summary>
    [Collection(SolvonoCollection.Name)]
    public class AuthTests(SolvonoFactory factory)
    {
        /// <summary>
        /// Used for every sign-up and first login; the first test then swaps it for N3wPass! on its
        /// own user.
        /// </summary>
        private const string Password = "Passw0rd!";

        /// <summary>
        /// Posts the body as JSON and parses the reply whatever its HTTP status, so failures show
        /// up through the body's status field.
        /// </summary>
        private static async Task<JsonElement> Post(HttpClient client, string url, object body)
            => await (await client.PostAsJsonAsync(url, body)).Content.ReadFromJsonAsync<JsonElement>();

        /// <summary>
        /// Throws if the reply has no numeric status property.
        /// </summary>
        private static int Status(JsonElement answer) => answer.GetProperty("status").GetInt32();

        /// <summary>
        /// Returns the decoded body of a mail sent to the address, so links inside it can be
        /// searched with a regex.
        /// </summary>
        private static string MailFor(string email)
        {
            // The folder comes from SOLVONO_MAILDIR with a fixed fallback; messages are read from
            // its new subfolder.
            var maildir = Path.Combine(Environment.GetEnvironmentVariable("SOLVONO_MAILDIR") ?? "/tmp/solvono-mail", "new");
            // Takes the last file, in the order the folder is listed, whose text mentions the
            // address; throws if none does.
            var mail = Directory.GetFiles(maildir).Select(File.ReadAllText).Last(m => m.Contains(email));
            // Headers end at the first blank line; a mail without one makes the index throw.
            var body = mail.Split("\n\n", 2)[1];
            // The base64 check looks at the whole text, headers included. Otherwise
            // quoted-printable soft line breaks are joined and =3D turned back into =, which keeps
            // token= links whole; other escapes stay as they are.
            return mail.Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(body, @"\s", ""))) : body.Replace("=\r\n", "").Replace("=\n", "").Replace("=3D", "=");
        }

        /// <summary>
        /// Marks the user active straight in the database, in its own scope and as a bulk update
        /// that skips change tracking, so the test can get past the pending-approval stage.
        /// </summary>
        private void Activate(string email)
        {
            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            context.Users.Where(u => u.Email == email).ExecuteUpdate(s => s.SetProperty(u => u.Status, UserStatus.Active));
        }

        [Fact]
        public async Task Customer_Registers_VerifiesByTheMailedLink_WaitsForApproval_ThenLogsInAndOut()
        {
            var client = factory.CreateClient();
            var email = TestData.Unique("ana") + "@test.local";
            var registration = new { name = "Ana Cruz", firstName = "Ana", lastName = "Cruz", email, password = Password, confirmPassword = Password, timeZone = "Europe/London" };

            // Registering the same address a second time gives 409.
            Assert.Equal(200, Status(await Post(client, "/auth/register-customer", registration)));
            Assert.Equal(409, Status(await Post(client, "/auth/register-customer", registration)));
            var login = new { email, password = Password, deviceToken = "device-token-1234567" };
            // Until the mailed link is used, login is refused with a message asking to verify the
            // email.
            Assert.Contains("verify your email", (await Post(client, "/auth/login", login)).GetProperty("message").GetString());

            // The token is the run of word characters, hyphens and dots after token= in the mail.
            var verifyToken = Regex.Match(MailFor(email), @"token=([\w\-\.]+)").Groups[1].Value;
            // The verification endpoint takes the mailed token as a bearer header, not in the
            // body.
            var verify = new HttpRequestMessage(HttpMethod.Post, "/auth/verify-account") { Headers = { Authorization = new AuthenticationHeaderValue("Bearer", verifyToken) } };
            Assert.Equal(200, Status(await (await client.SendAsync(verify)).Content.ReadFromJsonAsync<JsonElement>()));
            // Once verified but not yet active, the user is still turned away.
            Assert.Contains("approval is pending", (await Post(client, "/auth/login", login)).GetProperty("message").GetString());

            Activate(email);
            var loggedIn = await Post(client, "/auth/login", login);
            Assert.Equal(200, Status(loggedIn));
            var token = loggedIn.GetProperty("data").GetProperty("token").GetString();
            // Set on the client's defaults, so every later call goes out as this user until
            // cleared.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            Assert.Equal(email, (await client.GetFromJsonAsync<JsonElement>("/auth/User")).GetProperty("user").GetProperty("email").GetString());
            // The refresh token is sent as a bare JSON string body.
            var refresh = await Post(client, "/auth/refresh-token", loggedIn.GetProperty("data").GetProperty("refreshToken").GetString());
            Assert.Equal(200, Status(refresh));
            // A wrong previous password is answered 400 and leaves the password as it was, which
            // the next call relies on.
            Assert.Equal(400, Status(await Post(client, "/auth/change-previous-password", new { previousPassword = "wrong", password = "N3wPass!", confirmPassword = "N3wPass!" })));
            Assert.Equal(200, Status(await Post(client, "/auth/change-previous-password", new { previousPassword = Password, password = "N3wPass!", confirmPassword = "N3wPass!" })));
            // Logout takes the device token used at login from the query string and sends no body.
            Assert.Equal(200, Status(await (await client.PostAsync("/auth/logout?deviceToken=device-token-1234567", null)).Content.ReadFromJsonAsync<JsonElement>()));
            client.DefaultRequestHeaders.Authorization = null;
            // An anonymous login with the new password proves the change was stored; this login
            // sends no device token.
            Assert.Equal(200, Status(await Post(client, "/auth/login", new { email, password = "N3wPass!" })));
        }

        [Fact]
        public async Task AdminLogin_AcceptsTheSeededSuperAdmin_WithARoleClaimForTheAdminPolicy_AndRefusesWrongCredentials()
        {
            var client = factory.CreateClient();

            var answer = await Post(client, "/auth/adminlogin", new { email = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Email, password = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Password });

            Assert.Equal(200, Status(answer));
            // Reads the token without checking its signature, only to inspect claims and expiry.
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(answer.GetProperty("data").GetProperty("token").GetString());
            Assert.Equal("SuperAdmin", jwt.Claims.Single(c => c.Type == ClaimTypes.Role).Value);
            // Expiry must be more than 27 days away.
            Assert.True(jwt.ValidTo > DateTime.UtcNow.AddDays(27));
            // A wrong admin password gives 409, while an unknown address on the customer login
            // gives 404.
            Assert.Equal(409, Status(await Post(client, "/auth/adminlogin", new { email = SolvonoInitialData.SolvonoSuperAdmin.SuperAdmin_Email, password = "wrong" })));
            Assert.Equal(404, Status(await Post(client, "/auth/login", new { email = "nobody@test.local", password = Password })));
        }

        [Fact]
        public async Task KitchenAndRider_RegisterWithTheirFiles()
        {
            var client = factory.CreateClient();
            // Builds a fresh part on each call so each form gets its own content object; the bytes
            // are plain text labelled image/png.
            ByteArrayContent File() => new ByteArrayContent(Encoding.UTF8.GetBytes("image")) { Headers = { ContentType = new("image/png") } };
            MultipartFormDataContent Form(string email, params (string, string)[] fields)
            {
                // Fields both sign-ups share, plus the profile image; each caller's extra fields
                // are appended after.
                var form = new MultipartFormDataContent { { new StringContent(email), "Email" }, { new StringContent(Password), "Password" }, { new StringContent(Password), "ConfirmPassword" }, { new StringContent("Europe/London"), "TimeZone" }, { File(), "Image", "me.png" } };
                foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
                return form;
            }
            var kitchenEmail = TestData.Unique("kitchen") + "@test.local";
            // Opening hours travel as one JSON string in a form field: a single day, 09:00 to
            // 21:00.
            var kitchenForm = Form(kitchenEmail, ("Name", "Mama Kitchen"), ("OwnerName", "Rosa Diaz"), ("Kitchen_Timings", "{\"Timings\":[{\"DayOfWeek\":1,\"OpeningTime\":\"09:00:00\",\"ClosingTime\":\"21:00:00\",\"Status\":true}]}"));
            kitchenForm.Add(File(), "Kitchen_Images", "dish.png");
            var riderEmail = TestData.Unique("rider") + "@test.local";
            // The vehicle type is sent as the enum's number.
            var riderForm = Form(riderEmail, ("Name", "Sam Rider"), ("VehicalType", "0"));
            riderForm.Add(File(), "NewDocuments", "licence.png");

            Assert.Equal(200, Status(await (await client.PostAsync("/auth/register-kitchen", kitchenForm)).Content.ReadFromJsonAsync<JsonElement>()));
            Assert.Equal(200, Status(await (await client.PostAsync("/auth/register-rider", riderForm)).Content.ReadFromJsonAsync<JsonElement>()));

            using var scope = factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            // Checks what the kitchen sign-up stored rather than its reply: one image, and the
            // single timing closing at 21:00.
            var kitchen = await context.Kitchens.Include(k => k.KitchenImages).Include(k => k.KitchenTimings).SingleAsync(k => k.User.Email == kitchenEmail);
            Assert.Single(kitchen.KitchenImages);
            Assert.Equal(new TimeSpan(21, 0, 0), kitchen.KitchenTimings.Single().ClosingTime);
            // The rider's licence file must be stored as exactly one document.
            Assert.Equal(1, await context.RiderDocuments.CountAsync(d => d.Rider.User.Email == riderEmail));
        }

        [Fact]
        public async Task SmsOtp_IsCheckedAgainstTheCodeSent_AndForgotPasswordMailsTheUser()
        {
            var client = factory.CreateClient();
            // A random seven-digit tail keeps numbers from repeating across runs.
            var phone = "+1555" + Random.Shared.Next(1000000, 9999999);

            var sent = await Post(client, "/auth/send-otp", new { phone, userSignupAs = "Customer" });
            // The code is not echoed in the reply; data.otp is null.
            Assert.Equal(JsonValueKind.Null, sent.GetProperty("data").GetProperty("otp").ValueKind);
            using var standIn = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:12111") };
            // The code is taken from the first message the local message service logged for this
            // number.
            var sms = (await standIn.GetFromJsonAsync<JsonElement>($"/_standin/twilio/messages?to={Uri.EscapeDataString(phone)}")).GetProperty("messages")[0].GetProperty("body").GetString();
            var otp = Regex.Match(sms!, @"\d{6}").Value;

            // Picks a wrong code that can't equal the real one: 111111 when the real code is
            // 000000, else 000000.
            Assert.Equal(409, Status(await Post(client, "/auth/verify-sms-otp", new { phone, otp = otp == "000000" ? "111111" : "000000" })));
            Assert.Equal(200, Status(await Post(client, "/auth/verify-sms-otp", new { phone, otp })));

            var email = TestData.Unique("forgot") + "@test.local";
            // Its reply isn't checked; the sign-up mails the address once, so together with the
            // reset mail two files must mention it.
            await Post(client, "/auth/register-customer", new { name = "F", email, password = Password, confirmPassword = Password, timeZone = "UTC" });
            Assert.Equal(200, Status(await (await client.PostAsync($"/auth/forgotpassword?email={email}", null)).Content.ReadFromJsonAsync<JsonElement>()));
            // The unique address keeps other tests' mails out of this count.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("SOLVONO_MAILDIR") ?? "/tmp/solvono-mail", "new")).Count(f => System.IO.File.ReadAllText(f).Contains(email)));
        }

        [Fact]
        public async Task AppleSignIn_MakesACustomerFromTheTokensClaims_WhileGoogleSignInNeedsGooglesKeys()
        {
            var client = factory.CreateClient();
            var email = TestData.Unique("apple") + "@test.local";
            // An unsigned token carrying only email, verification, name and subject claims.
            var idToken = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: [new("email", email), new("email_verified", "true"), new("name", "Apple User"), new("sub", "apple-1")]));

            var apple = await Post(client, "/auth/apple-signin", new { idToken, deviceToken = "device-token-7654321" });

            // Apple sign-in accepts these claims and issues a token.
            Assert.Equal(200, Status(apple));
            Assert.False(string.IsNullOrEmpty(apple.GetProperty("data").GetProperty("token").GetString()));
            // The same token sent to Google sign-in must not succeed.
            Assert.NotEqual(200, Status(await Post(client, "/auth/google-signin", new { idToken, timeZone = "UTC" })));
        }
    }
}
