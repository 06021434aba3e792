// Stand-in for Unity's engine (UnityEngine.SocialPlatforms): the shapes a social platform's users,
// scores and leaderboards take (ILocalUser is what Social.localUser answers, the local user of
// Social.Active, an ISocialPlatform).
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    public interface IScore
    {
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        UserScope userScope { get; set; }
        Range range { get; set; }
        TimeScope timeScope { get; set; }
    }

    public enum UserScope
    {
        Global,
        FriendsOnly
    }

    public enum TimeScope
    {
        Today,
        ThisWeek,
        AllTime
    }

    public struct Range
    {
        public int from;
        public int count;

        public Range(int fromValue, int valueCount)
        {
            from = fromValue;
            count = valueCount;
        }
    }
}
