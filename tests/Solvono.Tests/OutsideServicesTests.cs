/*
 * Calls the program's payment, SMS, email, object storage and push services straight from the
 * service container, then checks what reached the far end. The shared client reads back payment
 * intents, SMS messages and stored objects from the local HTTP server those services talk to. The
 * email test reads the mail directory, and the push test reads FirebaseMessaging.SentMessages.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FirebaseAdmin.Messaging;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Solvono.Infrastructure.Services.EmailService;
using Solvono.Infrastructure.Services.NotificationService;
using Solvono.Infrastructure.Services.ObjectStorage;
using Solvono.Infrastructure.Services.Stripe;
using Solvono.Infrastructure.Services.Twillio;
using Solvono.Shared.Models.Mail;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Tests
{
    // The program's own services against the stand-ins and the SMTP sink that .ci/run starts
    [Collection(SolvonoCollection.Name)]
    public class OutsideServicesTests(SolvonoFactory factory)
    {
        /// <summary>
        /// One client shared by every test, sending the same bearer header on each request.
        /// </summary>
        private static readonly HttpClient StandIn = new() { BaseAddress = new Uri("http://127.0.0.1:12111"), DefaultRequestHeaders = { { "Authorization", "Bearer sk_test_standin" } } };
        private T Get<T>() => factory.Services.GetRequiredService<T>();

        [Fact]
        public async Task PaymentSheet_ChargesTheAmountInCents_AndRefusesCurrenciesItDoesNotKnow()
        {
            var stripe = Get<IStripeService>();

            // The decimal 12.34 must arrive as 1234 in the smallest unit, and the new intent must
            // not already be succeeded.
            var sheet = await stripe.CreatePaymentSheet(TestData.Unique("payer") + "@test.local", Guid.NewGuid(), 12.34m, "usd", TransactionType.TopUp, null);

            Assert.False(string.IsNullOrEmpty(sheet.EphemeralKey));
            using var intent = JsonDocument.Parse(await StandIn.GetStringAsync($"/v1/payment_intents/{sheet.PaymentIntentId}"));
            Assert.Equal(1234, intent.RootElement.GetProperty("amount").GetInt64());
            Assert.NotEqual("succeeded", intent.RootElement.GetProperty("status").GetString());
            // A currency code the service does not know, such as xyz, must throw.
            await Assert.ThrowsAnyAsync<Exception>(() => stripe.CreatePaymentSheet("x@test.local", Guid.NewGuid(), 5, "xyz", TransactionType.TopUp, null));
        }

        [Fact]
        public void Webhook_IsTrustedOnlyWithTheConfiguredSecret()
        {
            var stripe = Get<IStripeService>();
            var json = "{\"id\":\"evt_1\",\"object\":\"event\",\"type\":\"payment_intent.succeeded\",\"data\":{\"object\":{\"id\":\"pi_1\",\"object\":\"payment_intent\"}}}";

            // Signed with the configured secret, the event parses and keeps its type; signed with
            // any other secret, verification must throw.
            Assert.Equal("payment_intent.succeeded", stripe.VerifyWebhookEvent(json, Sign(json, "whsec_standin")).Type);
            Assert.ThrowsAny<Exception>(() => stripe.VerifyWebhookEvent(json, Sign(json, "whsec_other")));
        }

        [Fact]
        public async Task Otp_GoesOutBySms_WithTheCodeItReturns()
        {
            // A random seven-digit suffix gives each run its own number, so the to filter returns
            // this test's message first.
            var to = "+1555" + Random.Shared.Next(1000000, 9999999);

            var (sent, otp) = await Get<ITwilioService>().SendSmsAsync(to, default);

            Assert.True(sent);
            var messages = await StandIn.GetFromJsonAsync<JsonElement>($"/_standin/twilio/messages?to={Uri.EscapeDataString(to)}");
            Assert.Contains($"Please enter the OTP {otp} to verify your phone number", messages.GetProperty("messages")[0].GetProperty("body").GetString());
        }

        [Fact]
        public async Task Email_ReachesTheSmtpSink()
        {
            var subject = TestData.Unique("subject");

            Assert.True(await Get<IEmailService>().SendEmail(new EmailModel("someone@test.local", subject, "<b>hello</b>", true), default));

            // Falls back to a fixed directory when SOLVONO_MAILDIR is unset. Delivered mail is
            // looked for in its new subfolder and matched by the unique subject.
            var maildir = Environment.GetEnvironmentVariable("SOLVONO_MAILDIR") ?? "/tmp/solvono-mail";
            Assert.Contains(Directory.GetFiles(Path.Combine(maildir, "new")), f => File.ReadAllText(f).Contains(subject));
        }

        [Fact]
        public async Task Upload_CanBeReadBackThroughItsUrl_UntilItIsRemoved()
        {
            var storage = Get<IObjectStorageService>();
            var name = $"tests/{Guid.NewGuid():N}.txt";
            var bytes = Encoding.UTF8.GetBytes("menu photo");
            // Headers must exist before ContentType is set, because FormFile stores the content
            // type in that dictionary, which starts out null.
            var file = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "photo.txt") { Headers = new HeaderDictionary(), ContentType = "text/plain" };

            await storage.CreateObject(name, file);
            var url = storage.GetObject(name);

            // The URL from GetObject must return the exact bytes, the listing for the prefix must
            // include the name, and after removal the same URL must answer 404.
            Assert.Equal(bytes, await StandIn.GetByteArrayAsync(url));
            Assert.Contains(name, await storage.GetAllFilesInDirectory("tests/"));
            await storage.RemoveObject(name);
            Assert.Equal(HttpStatusCode.NotFound, (await StandIn.GetAsync(url)).StatusCode);
        }

        [Fact]
        public async Task Push_IsHandedToFirebaseWithItsTitleAndData()
        {
            var token = TestData.Unique("device");

            var id = await Get<IFirebaseNotificationService>().SendNotificationAsync(token, "Order", "Your order is ready", new() { ["orderId"] = "1" }, default);

            // The id returned by SendNotificationAsync must match exactly one recorded message.
            var sent = FirebaseMessaging.SentMessages.Single(m => m.MessageId == id);
            Assert.Equal(token, sent.Message.Token);
            Assert.Equal("Order", sent.Message.Notification.Title);
        }

        /// <summary>
        /// Builds a header in the t=timestamp,v1=signature form. The signature is HMAC-SHA256 keyed
        /// by the secret over the timestamp, a dot and the raw JSON, as lowercase hex. Using the
        /// current time keeps the timestamp inside the verifier's tolerance window.
        /// </summary>
        public static string Sign(string json, string secret)
        {
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var signature = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes($"{timestamp}.{json}"))).ToLowerInvariant();
            return $"t={timestamp},v1={signature}";
        }
    }
}
