// Stand-in for the FirebaseAdmin package's Message and Notification: no registry here serves the package.
namespace FirebaseAdmin.Messaging
{
    /// <summary>A push message to one device, named by its registration token.</summary>
    public sealed class Message
    {
        /// <summary>
        /// Unlike the library's Message, there is no Topic or Condition target.
        /// </summary>
        public string Token { get; set; }

        public Notification Notification { get; set; }

        public IReadOnlyDictionary<string, string> Data { get; set; }
    }

    /// <summary>The title and body that the device shows.</summary>
    public sealed class Notification
    {
        public string Title { get; set; }

        public string Body { get; set; }
    }
}
