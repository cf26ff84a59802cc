/*
 * Sends an SMS given only a phone number, returning a bool and int pair.
 */
namespace Solvono.Infrastructure.Services.Twillio;

public interface ITwilioService
{
    Task<(bool, int)> SendSmsAsync(string toPhoneNumber, CancellationToken cancellationToken);
}
