// Stand-in for the Google Play Games plugin's Android bindings (Com.Google.Android.Gms: the types
// the bindings in the game name but do not declare). Only names: nothing on this device talks to Google
// Play services.
namespace Com.Google.Android.Gms.Common.Api
{
    public class GoogleApiClient
    {
    }

    public class PendingResult<R>
    {
    }

    public class Status
    {
    }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public class PlayerStats
    {
    }

    public class Stats_LoadPlayerStatsResultObject
    {
    }
}
