/*
 * Sends email through an EmailHelper that the constructor builds from configuration and a logger.
 */
using Serilog;
using Solvono.Shared.Models.Mail;
using Microsoft.Extensions.Configuration;
using Solvono.Shared.Helpers.EmailHelper;

namespace Solvono.Infrastructure.Services.EmailService
{
    public class EmailService : IEmailService
    {
        private readonly EmailHelper _emailHelper;
        public EmailService(IConfiguration configuration, ILogger logger)
        {
            _emailHelper = new EmailHelper(configuration, logger);
        }

        public async Task<bool> SendEmail(EmailModel emailModel, CancellationToken cancellationToken)
        {
            // Nothing here is awaited, so the helper runs synchronously before the task is
            // returned.
            return _emailHelper.SendEmail(emailModel, cancellationToken);
        }
    }
}
