// Stand-in for the FirebaseAdmin package's FirebaseMessaging: records each message instead of sending it.
namespace FirebaseAdmin.Messaging
{
    /// <summary>A message that SendAsync was asked to send, with the id it answered.</summary>
    public sealed record SentMessage(string MessageId, Message Message);

    /// <summary>Sends push messages for one app. Here it records them: see <see cref="SentMessages"/>.</summary>
    public sealed class FirebaseMessaging
    {
        private static readonly object Lock = new();
        private static readonly List<SentMessage> Sent = new();
        private readonly FirebaseApp _app;

        private FirebaseMessaging(FirebaseApp app)
        {
            _app = app;
        }

        /// <summary>Every message sent in this process so far, oldest first.</summary>
        public static IReadOnlyList<SentMessage> SentMessages
        {
            get
            {
                lock (Lock)
                {
                    return Sent.ToList();
                }
            }
        }

        public static FirebaseMessaging GetMessaging(FirebaseApp app)
        {
            ArgumentNullException.ThrowIfNull(app);
            return new FirebaseMessaging(app);
        }

        /// <summary>Records the message and answers its new id, "projects/{project}/messages/{id}".</summary>
        public Task<string> SendAsync(Message message, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(message);
            cancellationToken.ThrowIfCancellationRequested();
            if (string.IsNullOrWhiteSpace(message.Token))
            {
                throw new ArgumentException("The message must name the device token to send to.", nameof(message));
            }
            if (string.IsNullOrEmpty(_app.ProjectId))
            {
                throw new InvalidOperationException("The service-account credential names no project id.");
            }

            var messageId = $"projects/{_app.ProjectId}/messages/{Guid.NewGuid():N}";
            lock (Lock)
            {
                Sent.Add(new SentMessage(messageId, message));
            }
            return Task.FromResult(messageId);
        }
    }
}
