// Stand-in for the ad network behind ZalnoviaAds, which is not here: it has no ad to show. Only a
// test's own call (StandInSetAdAvailable) gives it an ad; showing that ad then completes at once
// with its reward earned.
namespace Ads
{
    public static class AdNetwork
    {
        static bool s_hasAd;

        /// <summary>
        /// Stand-in only, for tests: whether the network has an ad to show.
        /// </summary>
        public static void StandInSetAdAvailable(bool available)
        {
            s_hasAd = available;
        }

        public static bool HasAd(int zoneId)
        {
            return s_hasAd;
        }

        /// <summary>
        /// Shows an ad of the zone; false when there is none. An ad that is shown is used up.
        /// </summary>
        public static bool Show(int zoneId)
        {
            if (!s_hasAd)
            {
                return false;
            }
            s_hasAd = false;
            return true;
        }
    }
}
