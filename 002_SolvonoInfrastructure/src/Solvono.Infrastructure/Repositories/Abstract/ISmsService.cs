/*
 * Contract for sending a text message to one recipient, with no cancellation token.
 */
namespace Solvono.Infrastructure.Repositories.Abstract;

public interface ISmsService
{
    Task SendSmsAsync(string to, string message);
}
