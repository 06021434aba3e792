using UnityEngine;

namespace Zalnovia
{
    /// <summary>
    /// Shows the ad of a placement when the ad network has one for it.
    /// </summary>
    public class AdsManager : ZalnoviaSingleton<AdsManager>
    {
        public enum AdZone
        {
            Default,
            HomeScreen
        }

        public void ShowAdIfRequired(AdZone zone)
        {
            ZalnoviaAds ads = ZalnoviaAds.Get;
            if (ads.IsAdCached((int)zone))
            {
                ads.ShowAd((int)zone);
            }
            else
            {
                ads.CacheAd((int)zone);
            }
        }
    }
}
