// Stand-in for the FirebaseAdmin package's FirebaseApp and AppOptions: no registry here serves the package.
using Google.Apis.Auth.OAuth2;

namespace FirebaseAdmin
{
    /// <summary>Settings of a Firebase app: the credential of its service account.</summary>
    public sealed class AppOptions
    {
        public GoogleCredential Credential { get; set; }
    }

    /// <summary>The default Firebase app; there is one a process, as with the real package.</summary>
    public sealed class FirebaseApp
    {
        private static readonly object Lock = new();
        private static FirebaseApp _default;

        private FirebaseApp(AppOptions options)
        {
            Options = options;
        }

        internal AppOptions Options { get; }

        /// <summary>The project id, read from the service-account credential.</summary>
        internal string ProjectId =>
            (Options.Credential?.UnderlyingCredential as ServiceAccountCredential)?.ProjectId;

        public static FirebaseApp Create(AppOptions options)
        {
            ArgumentNullException.ThrowIfNull(options);
            if (options.Credential == null)
            {
                throw new ArgumentException("Credential must be set in the app options.", nameof(options));
            }

            lock (Lock)
            {
                if (_default != null)
                {
                    throw new ArgumentException("The default FirebaseApp already exists.");
                }
                _default = new FirebaseApp(options);
                return _default;
            }
        }
    }
}
