// Stand-in for Unity's engine (UnityEngine.Social): the platform's social services. The local user
// is the active platform's (a plugin such as Google Play Games makes itself active); with none
// activated there is no platform here, and the local user is not signed in. Reports answer
// failure, no users are found, and the platform's screens do not open.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static partial class Social
    {
        /// <summary>The active social platform: none until a plugin activates its own.</summary>
        public static ISocialPlatform Active { get; set; } = new NoPlatform();

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static ILeaderboard CreateLeaderboard()
        {
            return new Leaderboard();
        }

        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            callback?.Invoke(new IUserProfile[0]);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void ShowAchievementsUI()
        {
        }

        public static void ShowLeaderboardUI()
        {
        }

        sealed class NoPlatform : ISocialPlatform
        {
            public ILocalUser localUser { get; } = new LocalUser();
        }

        sealed class LocalUser : ILocalUser
        {
            public bool authenticated
            {
                get { return false; }
            }

            public string userName
            {
                get { return ""; }
            }

            public string id
            {
                get { return "0"; }
            }

            public Texture2D image
            {
                get { return null; }
            }
        }

        sealed class Leaderboard : ILeaderboard
        {
            public string id { get; set; } = "";
            public UserScope userScope { get; set; }
            public SocialPlatforms.Range range { get; set; } = new SocialPlatforms.Range(1, 10);
            public TimeScope timeScope { get; set; } = TimeScope.AllTime;
        }
    }
}
