/*
 * Runs the watch-to-earn popup: it lists the current rewarded-ad promotion, counts down its time
 * left and drives a watch-then-claim chain. RefreshContent fills one spawned row per ad, plus a
 * fixed item for the last ad, and may start an ad at once. WatchNextVideo shows a loading popup
 * and subscribes to the ad events. OnIncentivePerformed reports the reward and claims it on the
 * server. OnAdClaimedOnServer then refreshes and either caches the next ad or closes the popup.
 * The static IsWatchingAd flag stops a second ad from starting until the first one closes.
 */
using QuaroLia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class UIWTEPopup : ZalnoviaScreenBase
{
    [Header("WTE Popup")]
    [SerializeField] private UIButtonSpawner m_watchNext = null;
    [SerializeField] private Transform m_adsParent = null;
    [SerializeField] private GameObject m_adTemplate = null;
    [SerializeField] private UIWTEAdListItem m_lastAd = null;
    [SerializeField] private CountdownTimer m_wteTimer = null;
    [SerializeField] private ZalnoviaImage m_earnCoinImage = null;
    [SerializeField] private ZalnoviaText m_earnReward = null;
    [SerializeField] private GameObject m_earnedSection = null;
    public static bool IsWatchingAd = false;

    /// <summary>
    /// Keeps the label's starting text as a format string with one slot for the amount. It is
    /// captured once because ShowRewardText overwrites that same label.
    /// </summary>
    private string m_earnRewardsLabel;
    private UIWTEAdListItem[] m_adUIItems;

    protected override void Start()
    {
        base.Start();
        // Server updates to the ads reach OnAdsUpdatedFromServer, which refreshes only while the
        // popup is open.
        ZalnoviaSingleton<RewardedAdsManager>.Get.OnUpdated.AddListener(OnAdsUpdatedFromServer);
    }

    private void OnAdsUpdatedFromServer()
    {
        if(IsOpen)
        {
            RefreshContent(false);
        }
    }
    
    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);

        // A boxed true payload hides the earned section and starts the next ad at once if one is
        // available; null or false shows the earned section.
        bool triggeredFromWTEPopup = payload != null && (bool)payload;

        m_earnedSection.SetActive(!triggeredFromWTEPopup);

        if (string.IsNullOrEmpty(m_earnRewardsLabel))
        {
            m_earnRewardsLabel = m_earnReward.text;
        }

        var promotion = ZalnoviaSingleton<RewardedAdsManager>.Get.Promotion;
        var ads = promotion.Ads;
        // TimeRemaining counts as seconds from server time, so 3600 sets the countdown one hour
        // past Game.ServerTime.
        m_wteTimer.TargetDate = Game.ServerTime.AddSeconds(promotion.TimeRemaining);

        // Items are built on the first refresh, and rebuilt when a later refresh has more ads
        // than the array can hold.
        if(m_adUIItems == null || m_adUIItems.Length < ads.Count - 1)
        {
            InstantiateUIItems(ads);
        }

        // Every ad except the last goes to a spawned row. With 4 ads, rows 0 to 2 are filled and
        // ad 3 goes to m_lastAd.
        for(int i = 0; i < ads.Count - 1; i++)
        {
            m_adUIItems[i].Show(i, ads[i]);
        }

        m_lastAd.Show(ads.Count - 1, ads[ads.Count - 1]);
        m_watchNext.gameObject.SetActive(ZalnoviaSingleton<RewardedAdsManager>.Get.HasAdsAvailable);

        if(triggeredFromWTEPopup && ZalnoviaSingleton<RewardedAdsManager>.Get.HasAdsAvailable)
        {
            WatchNextVideo();
        }
    }

    private void InstantiateUIItems(List<WTEPromotionAd> ads)
    {
        // The array holds ads.Count slots, but the loop below spawns ads.Count - 1 rows, so the
        // final slot stays null.
        m_adUIItems = new UIWTEAdListItem[ads.Count];
        m_adTemplate.SetActive(false);

        // DestroyImmediate makes childCount drop at once. With a deferred destroy, GetChild(0)
        // would keep returning the same child and the loop would not end.
        while(m_adsParent.childCount > 0)
        {
            DestroyImmediate(m_adsParent.GetChild(0).gameObject);
        }

        for(int i = 0; i < ads.Count - 1; i++)
        {
            var adObj = Instantiate(m_adTemplate, m_adsParent);
            var adItem = adObj.GetComponent<UIWTEAdListItem>();
            adObj.SetActive(true);
            m_adUIItems[i] = adItem;
        }
    }

    public void WatchNextVideo()
    {
        if(IsWatchingAd)
        {
            return;
        }

        IsWatchingAd = true;

        ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);

        var promotion = ZalnoviaSingleton<RewardedAdsManager>.Get.Promotion;

        // Removing both handlers first stops them being added twice when an earlier ad never
        // raised its events.
        ZalnoviaAds.IncentivePerformed -= OnIncentivePerformed;
        ZalnoviaAds.AdClosed -= OnAdClosed;

        if(ZalnoviaSingleton<RewardedAdsManager>.Get.HasAdsAvailable)
        {
            // Mute music whilst watching the ad
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.Mute);

            ZalnoviaAds.IncentivePerformed += OnIncentivePerformed;
            ZalnoviaAds.AdClosed += OnAdClosed;
            ZalnoviaSingleton<ZalnoviaAds>.Get.ShowAd(-2);
        }
        else
        {
            Debug.LogWarning("No ads available to watch!");
            ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
            IsWatchingAd = false;
        }
    }

    void OnAdClosed()
    {
        Debug.Log("[WTE] OnAdClosed");
        // Each handler removes itself, so one ad triggers it only once.
        ZalnoviaAds.AdClosed -= OnAdClosed;
        
        // Unmute music
        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.Unmute);

        ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
        IsWatchingAd = false;
    }

    void OnIncentivePerformed(string reward, int amount)
    {
        Debug.Log("[WTE] OnIncentivePerformed");
        ZalnoviaAds.IncentivePerformed -= OnIncentivePerformed;

        // The loading popup stays up while the claim is pending; OnAdClaimedOnServer closes it.
        ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);

        ReportAnalyticsEventForWatchedAd();
        ShowRewardText();

        // Ad has been watchted, let the server know
        ZalnoviaSingleton<RewardedAdsManager>.Get.ClaimAd(OnAdClaimedOnServer);
    }

    private void OnAdClaimedOnServer()
    {
        Debug.Log("[WTE] OnAdClaimedOnServer");
        RefreshContent(false);

        ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);

        if(ZalnoviaSingleton<RewardedAdsManager>.Get.HasAdsAvailable)
        {
            // Try to load next ad
            ZalnoviaSingleton<ZalnoviaAds>.Get.CacheAd(-2);
        }
        else
        {
            // No ads available, close
            ZalnoviaScreenManager.ClosePopup(PopupNames.WTEPopup);
        }
    }

    private void ReportAnalyticsEventForWatchedAd()
    {
        var ad = ZalnoviaSingleton<RewardedAdsManager>.Get.CurrentAd;
        var rewardType = ad.IsSoftCurrency ? "softCurrency" : "crate";

        ZalnoviaSingleton<AnalyticsCollector>.Get.VideoWatched(rewardType, ad.Amount);
    }

    private void ShowRewardText()
    {
        var ad = ZalnoviaSingleton<RewardedAdsManager>.Get.CurrentAd;
        m_earnCoinImage.gameObject.SetActive(ad.IsSoftCurrency);

        if(ad.IsSoftCurrency || ad.IsPremiumCurrency)
        {
            m_earnReward.text = string.Format(m_earnRewardsLabel, ad.Amount.ToString("N0"));
        }
    }
    
    private IEnumerator EditorDebugIncentivePerformed(float delay)
    {
        yield return new WaitForSeconds(delay);
        OnAdClosed();
        yield return null;
        OnIncentivePerformed(string.Empty, 0);
    }
}
