// Stand-in for Unity's engine (UnityEngine.Social): the platform's social services, and there is
// no platform here. The local user is not signed in; reports answer failure, no users are found,
// and the platform's screens do not open.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static partial class Social
    {
        public static ILocalUser localUser { get; } = new LocalUser();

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
