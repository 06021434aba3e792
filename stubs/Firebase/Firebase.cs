// Stand-in for Firebase (Firebase.FirebaseApp, DependencyStatus and Firebase.Messaging with its
// token and message events). The dependencies answer as available; no token or message arrives
// unless a test raises one (FirebaseMessaging.StandInRaiseToken / StandInRaiseMessage).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
    }

    public class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; private set; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message)
        {
            Message = message;
        }

        public FirebaseMessage Message { get; private set; }
    }

    public static class FirebaseMessaging
    {
        public static bool TokenRegistrationOnInitEnabled { get; set; }

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Stand-in only: a test delivers a registration token.
        /// </summary>
        public static void StandInRaiseToken(string token)
        {
            EventHandler<TokenReceivedEventArgs> handler = TokenReceived;
            if (handler != null)
            {
                handler(null, new TokenReceivedEventArgs(token));
            }
        }

        /// <summary>
        /// Stand-in only: a test delivers a push message.
        /// </summary>
        public static void StandInRaiseMessage(FirebaseMessage message)
        {
            EventHandler<MessageReceivedEventArgs> handler = MessageReceived;
            if (handler != null)
            {
                handler(null, new MessageReceivedEventArgs(message));
            }
        }
    }
}
