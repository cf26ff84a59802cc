/*
 * Builds one mail message from an EmailModel plus the sender, host, port, SSL flag and login read
 * from configuration, then sends it synchronously over SMTP. Every failure becomes a logged error
 * and a false result instead of an exception.
 */
using System.Net;
using System.Net.Mail;
using Microsoft.Extensions.Configuration;
using Serilog;
using Solvono.Shared.Models.Mail;

namespace Solvono.Shared.Helpers.EmailHelper
{
    // Sends mail by SMTP with the EmailSettings section of the configuration
    public class EmailHelper
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger _logger;

        public EmailHelper(IConfiguration configuration, ILogger logger)
        {
            _configuration = configuration;
            _logger = logger;
        }

        public bool SendEmail(EmailModel emailModel, CancellationToken cancellationToken)
        {
            try
            {
                var settings = _configuration.GetSection("EmailSettings");
                // A missing or malformed sender or recipient address throws here and ends in the
                // catch, returning false.
                using var message = new MailMessage(new MailAddress(settings["From"], settings["DisplayName"]), new MailAddress(emailModel.To))
                {
                    Subject = emailModel.Subject,
                    Body = emailModel.Body,
                    IsBodyHtml = emailModel.IsBodyHtml
                };
                // A missing Port falls back to 25 and a missing EnableSsl to false, while a value
                // that does not parse throws and is caught below.
                using var client = new SmtpClient(settings["Host"], int.Parse(settings["Port"] ?? "25"))
                {
                    EnableSsl = bool.Parse(settings["EnableSsl"] ?? "false")
                };
                // Credentials are set only when a username is configured.
                if (!string.IsNullOrEmpty(settings["Username"]))
                {
                    client.Credentials = new NetworkCredential(settings["Username"], settings["Password"]);
                }
                // Send blocks until the server accepts the message or throws.
                client.Send(message);
                return true;
            }
            catch (Exception ex)
            {
                // The recipient is logged so a failed send can be traced to its address.
                _logger.Error(ex, "SendEmail failed for {To}", emailModel.To);
                return false;
            }
        }
    }
}
