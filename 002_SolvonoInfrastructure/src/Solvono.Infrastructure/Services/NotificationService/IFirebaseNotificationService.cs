/*
 * Sends a titled notification to one token with optional string data, returning a string.
 */
namespace Solvono.Infrastructure.Services.NotificationService;

public interface IFirebaseNotificationService
{
    Task<string> SendNotificationAsync(
    string token,
    string title,
    string body,
    Dictionary<string, string> data = null, CancellationToken cancellationToken = default);
}
