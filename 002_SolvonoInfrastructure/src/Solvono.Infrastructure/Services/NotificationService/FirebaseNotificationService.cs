/*
 * Sends push notifications through Firebase Cloud Messaging to a single device token. The
 * constructor loads service-account credentials from a file and creates one messaging client,
 * which every send reuses.
 */
using FirebaseAdmin;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;

namespace Solvono.Infrastructure.Services.NotificationService
{
    public class FirebaseNotificationService : IFirebaseNotificationService
    {
        private readonly FirebaseMessaging _firebaseMessaging;

        public FirebaseNotificationService(string serviceAccountPath)
        {
            // This creates the default Firebase app, and the SDK rejects a second default app, so
            // only one instance should be constructed per process.
            var app = FirebaseApp.Create(new AppOptions()
            {
                Credential = GoogleCredential.FromFile(serviceAccountPath)
            });

            _firebaseMessaging = FirebaseMessaging.GetMessaging(app);
        }

        public async Task<string> SendNotificationAsync(string token, string title, string body, Dictionary<string, string> data, CancellationToken cancellationToken)
        {
            var message = new Message()
            {
                Token = token,
                Notification = new Notification
                {
                    Title = title,
                    Body = body
                },
                Data = data
            };

            // The task resolves to the message ID that Firebase assigns.
            return await _firebaseMessaging.SendAsync(message, cancellationToken);
        }
    }
}
