/*
 * Sends a one-time passcode by SMS through Twilio and returns the code, so the caller can later
 * compare it with what the user enters. The constructor sets up the process-wide Twilio client
 * with the configured credentials, and MessageResource.CreateAsync then uses that client.
 */
using Solvono.DataObject.DTOs.Twillio;
using Solvono.Infrastructure.Services.Twillio;
using Solvono.Shared.Helpers.GeneralHelpers;
using Microsoft.Extensions.Options;
using System.Threading;
using System.Threading.Tasks;
using Twilio;
using Twilio.Clients;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;

namespace Solvono.Infrastructure.Services.Twillio
{
    public class TwilioService : ITwilioService
    {
        private readonly TwilioSettings _settings;

        public TwilioService(IOptions<TwilioSettings> options)
        {
            _settings = options.Value;
            TwilioClient.Init(_settings.AccountSid, _settings.AuthToken);
        }

        public async Task<(bool, int)> SendSmsAsync(string toPhoneNumber, CancellationToken cancellationToken)
        {
            try
            {
                var OTP = GeneralHelpers.OtpGenerator();
                string message = $"Solvono Home Made Food: " + $"Please enter the OTP {OTP}" + $" to verify your phone number";

                var twilioMessage = await MessageResource.CreateAsync(
                    to: new PhoneNumber(toPhoneNumber),
                    from: new PhoneNumber(_settings.PhoneNumber),
                    body: message
                );

                // Success means Twilio reported no error code. Parsing the passcode to int drops
                // any leading zeros.
                return (twilioMessage.ErrorCode != null ? false : true, int.Parse(OTP));
            }
            catch
            {
                // Any exception, from sending or from parsing, reports failure with a code of 0.
                return (false, 0);
            }
        }
    }
}
