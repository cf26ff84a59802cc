/*
 * Implements INotificationService by passing the device token, title, body, data dictionary and
 * cancellation token unchanged to the injected FirebaseNotificationService and returning the
 * string its send call produces.
 */
using Solvono.Business.Abstract;
using Solvono.Infrastructure.Services.NotificationService;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Solvono.Business.Concrete
{
    public class NotificationService : INotificationService
    {
        private readonly FirebaseNotificationService _firebaseNotificationService;

        public NotificationService(FirebaseNotificationService firebaseNotificationService)
        {
            _firebaseNotificationService = firebaseNotificationService;
        }

        public async Task<string> NotifyAsync(string token, string title, string body,
            Dictionary<string, string> data, CancellationToken cancellationToken)
        {
            // Nothing is validated or caught here, so any exception from the send call reaches the
            // caller.
            return await _firebaseNotificationService.SendNotificationAsync(token, title, body, data, cancellationToken);
        }
    }
}
