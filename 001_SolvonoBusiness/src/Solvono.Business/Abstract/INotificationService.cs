/*
 * One async method sends a title, body and string data to a token.
 */
namespace Solvono.Business.Abstract
{
    public interface INotificationService
    {
        Task<string> NotifyAsync(string token, string title, string body, Dictionary<string, string> data,
            CancellationToken cancellationToken);
    }
}
