/*
 * Sends SMS text messages through Twilio, using a sender number and account credentials read from
 * configuration. The constructor sets up the static Twilio client, so it must run before
 * SendSmsAsync is called.
 */
using Solvono.Infrastructure.Repositories.Abstract;
using Microsoft.Extensions.Configuration;
using Twilio;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public class SmsService : ISmsService
    {
        private readonly string _twilioPhoneNumber;

        public SmsService(IConfiguration configuration)
        {
            // Initialize Twilio client using configured credentials
            _twilioPhoneNumber = configuration["Twilio:PhoneNumber"];
            TwilioClient.Init(
                configuration["Twilio:AccountSid"],
                configuration["Twilio:AuthToken"]
            );
        }

        // Send SMS without returning the message SID
        public async Task SendSmsAsync(string to, string message)
        {
            // The created message resource is discarded, and any Twilio error propagates to the
            // caller.
            await MessageResource.CreateAsync(
                body: message,
                from: new PhoneNumber(_twilioPhoneNumber),
                to: new PhoneNumber(to)
            );
        }
    }
}
