/*
 * Exposes POST api/notifications/send, which passes the token, title, body and cancellation token
 * to the injected notification service and returns the message id it produces.
 */
namespace Solvono.Presentation.Controllers.Notification;

[Route("api/[controller]")]
[ApiController]
public class NotificationsController : ControllerBase
{
    private readonly IFirebaseNotificationService _notificationService;

    public NotificationsController(IFirebaseNotificationService notificationService)
    {
        _notificationService = notificationService;
    }

    [HttpPost("send")]
    public async Task<IActionResult> SendNotification([FromBody] NotificationRequestDto request, CancellationToken cancellationToken)
    {
        try
        {
            string messageId = await _notificationService.SendNotificationAsync(
                   request.Token,
                   request.Title,
                   request.Body,cancellationToken: cancellationToken);

            return Ok(new { MessageId = messageId });
        }
        catch (Exception ex)
        {
            // Failures still come back as HTTP 200 with an Error field instead of MessageId, so
            // callers must inspect the body rather than the status code.
            return Ok(new { Error = "Failed to send notification." });
        }
    }
}
