// Stand-in for the Google Play Games plugin (GooglePlayGames: PlayGamesPlatform,
// PlayGamesLocalUser, PlayGamesUserProfile). The sign-in service is not here: the platform
// initialises and activates (it becomes Unity's active social platform, so Social.localUser is its
// local user), and an Authenticate call answers false (not signed in) unless a test has called
// PlayGamesPlatform.StandInSignIn; the signed-in user's name is its id.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform s_instance;
        private static string s_standInUserId;
        private static string s_standInServerAuthCode;

        private readonly PlayGamesLocalUser m_localUser;
        private bool m_authenticated;

        private PlayGamesPlatform()
        {
            m_localUser = new PlayGamesLocalUser(this);
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new PlayGamesPlatform();
                }
                return s_instance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            s_instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>
        /// Stand-in only: a test signs this user in; later Authenticate calls succeed.
        /// </summary>
        public static void StandInSignIn(string userId, string serverAuthCode)
        {
            s_standInUserId = userId;
            s_standInServerAuthCode = serverAuthCode;
        }

        public ILocalUser localUser
        {
            get { return m_localUser; }
        }

        public string GetUserId()
        {
            return m_authenticated ? s_standInUserId : null;
        }

        internal bool IsAuthenticated()
        {
            return m_authenticated;
        }

        public string GetServerAuthCode()
        {
            return m_authenticated ? s_standInServerAuthCode : null;
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
        }

        public void SignOut()
        {
            m_authenticated = false;
        }

        internal void Authenticate(Action<bool> callback)
        {
            m_authenticated = s_standInUserId != null;
            if (callback != null)
            {
                callback(m_authenticated);
            }
        }
    }

    public class PlayGamesUserProfile
    {
        public string AvatarURL { get; set; }

        public Texture2D image { get; set; }
    }

    public class PlayGamesLocalUser : PlayGamesUserProfile, ILocalUser
    {
        private readonly PlayGamesPlatform m_platform;

        internal PlayGamesLocalUser(PlayGamesPlatform platform)
        {
            m_platform = platform;
        }

        public bool authenticated
        {
            get { return m_platform.IsAuthenticated(); }
        }

        public string id
        {
            get { return m_platform.GetUserId() ?? "0"; }
        }

        public string userName
        {
            get { return m_platform.GetUserId() ?? string.Empty; }
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            m_platform.Authenticate(callback);
        }
    }
}
