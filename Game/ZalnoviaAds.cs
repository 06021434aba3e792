using System;
using UnityEngine;

/// <summary>
/// Rewarded and interstitial ads from the ad network: an ad of a zone is cached, then shown;
/// closing it raises AdClosed, and a rewarded one that was watched raises IncentivePerformed first.
/// </summary>
public class ZalnoviaAds : ZalnoviaSingleton<ZalnoviaAds>
{
    public enum GDPRConsent
    {
        Unknown,
        Given,
        Refused
    }

    public static event Action AdClosed;
    public static event Action<string, int> IncentivePerformed;
    public static event Action InterstitialClosed;

    /// <summary>
    /// When false, Create makes the ads object at once rather than on first use.
    /// </summary>
    public static bool LazyCreate { get; set; } = true;

    public static bool IsShowingAd { get; private set; }

    public static GDPRConsent Consent { get; private set; }

    public static void SetGDPRConsent(GDPRConsent consent)
    {
        Consent = consent;
    }

    public bool IsAdCached(int zoneId)
    {
        return Ads.AdNetwork.HasAd(zoneId);
    }

    public void CacheAd(int zoneId)
    {
        ZalnoviaCore.Log("[ZalnoviaAds] - Caching an ad for zone " + zoneId);
    }

    /// <summary>
    /// Shows an ad of the zone; the network answers on a later frame, and with none to show it
    /// closes with nothing earned.
    /// </summary>
    public void ShowAd(int zoneId)
    {
        IsShowingAd = true;
        Ads.AdNetwork.Show(zoneId, watched =>
        {
            if (watched)
            {
                IncentivePerformed?.Invoke(string.Empty, 0);
            }
            else
            {
                ZalnoviaCore.Log("[ZalnoviaAds] - No ad to show for zone " + zoneId);
            }
            IsShowingAd = false;
            AdClosed?.Invoke();
        });
    }
}
