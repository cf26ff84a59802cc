/*
 * Sends an EmailModel and reports the outcome as a bool.
 */
using Solvono.Shared.Models.Mail;

namespace Solvono.Infrastructure.Services.EmailService;

public interface IEmailService
{
    Task<bool> SendEmail(EmailModel emailModel, CancellationToken cancellationToken);
}
