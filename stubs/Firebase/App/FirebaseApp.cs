// Stand-in for the Firebase app (Firebase): the default app, its options, and the exception that Firebase raises.
using System;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        public AppOptions Options { get; } = new AppOptions();
    }

    public sealed class AppOptions
    {
        public Uri DatabaseUrl { get; set; }
    }

    public class FirebaseException : Exception
    {
        public FirebaseException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
