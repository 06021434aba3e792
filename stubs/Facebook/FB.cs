// Stand-in for the Facebook SDK for Unity (Facebook.Unity: FB, AccessToken, the result interfaces
// and delegates). The sign-in service is not here: Init completes at once; a login answers as
// cancelled (not signed in) unless a test has called FB.StandInSignIn; the Graph API answers "me"
// with the signed-in user's id; other Graph API calls, feed shares and app requests answer with an
// error.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    internal class StandInResult : ILoginResult, IGraphResult, IShareResult, IAppRequestResult
    {
        public StandInResult(string error, string rawResult = null)
        {
            Error = error;
            RawResult = rawResult;
        }

        public string Error { get; private set; }
        public string RawResult { get; private set; }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString)
        {
            TokenString = tokenString;
        }

        /// <summary>
        /// Null while nobody is signed in.
        /// </summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
    }

    public static class FB
    {
        private const string k_graphError = "Facebook Graph API is not available";

        private static string s_standInUserId;
        private static string s_standInToken;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// onHideUnity is ignored here; the Facebook SDK calls it when its dialogs cover or uncover
        /// the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>
        /// Does nothing in this stub; the Facebook SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp()
        {
        }

        /// <summary>
        /// Permissions are ignored here, as in the publish login below; the Facebook SDK asks the
        /// user to grant them.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(callback);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// method and formData are ignored here, and a "me?" query gets only the id; the Graph API
        /// returns the fields the query names.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (callback != null)
            {
                bool me = IsLoggedIn && query.StartsWith("me?", StringComparison.Ordinal);
                callback(me ? new StandInResult(null, "{\"id\":\"" + s_standInUserId + "\"}") : new StandInResult(k_graphError));
            }
        }

        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, FacebookDelegate<IShareResult> callback = null)
        {
            if (callback != null)
            {
                callback(new StandInResult(k_graphError));
            }
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (callback != null)
            {
                callback(new StandInResult(k_graphError));
            }
        }

        /// <summary>
        /// Stand-in only: a test signs this user in, with this access token; later logins succeed.
        /// </summary>
        public static void StandInSignIn(string userId, string tokenString)
        {
            s_standInUserId = userId;
            s_standInToken = tokenString;
        }

        private static void LogIn(FacebookDelegate<ILoginResult> callback)
        {
            if (s_standInToken != null)
            {
                AccessToken.CurrentAccessToken = new AccessToken(s_standInToken);
            }
            if (callback != null)
            {
                callback(new StandInResult(IsLoggedIn ? null : "Login cancelled"));
            }
        }
    }
}
