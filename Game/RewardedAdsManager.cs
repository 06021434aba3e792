/*
 * Tracks a server-driven rewarded-ad promotion and how many of its ads the player has already
 * watched. OnGotServerAds replaces the whole Promotion from the adRewardConfig section and sets
 * CurrentAdIndex from adRewardProgress. ClaimAd asks the backend to claim; on reply it opens crate
 * rewards for the ad at the old index before advancing it. Update polls every frame and requests
 * fresh data once Promotion.ShouldRefresh is set, with IsLoading keeping one request in flight at
 * a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class RewardedAdsManager : ZalnoviaSingleton<RewardedAdsManager>
{
    /* ------------------------- Public Attributes ------------------------- */

    public UnityEvent OnUpdated = new UnityEvent();

    /* ------------------------- Protected Attributes ------------------------ */

    public bool IsLoading { get; protected set; } = true;
    public WTEPromotion Promotion { get; protected set; } = new WTEPromotion();

    /* ---------------------------- Public Methods --------------------------- */

    public bool IsReady { get; protected set; } = false;
    public int CurrentAdIndex { get; protected set; } = 0;

    public WTEPromotionAd CurrentAd
    {
        get
        {
            // Throws once CurrentAdIndex has reached Ads.Count, such as after every ad is watched;
            // check HasAdsAvailable first.
            return Promotion.Ads[CurrentAdIndex];
        }
    }

    public bool HasAdsAvailable
    {
        get
        {
            return CurrentAdIndex < Promotion.Ads.Count;
        }
    }

    /* ---------------------------- Unity Methods ---------------------------- */

    void Update()
    {
        // IsLoading starts true, so no refresh is requested here until OnGotServerAds has run once
        // and cleared it.
        if (!IsLoading && Promotion != null && Promotion.ShouldRefresh)
        {
            UpdateFromServer();
        }
    }

    /* ---------------------------- Public Methods --------------------------- */

    private void UpdateFromServer()
    {
        if (!IsLoading)
        {
            IsLoading = true;
            BackendAPI.GetAdsProgress(OnGotServerAds);
        }
    }

    public void ClaimAd(Action callback)
    {
        BackendAPI.ClaimRewardedAd((response)
            =>
            {
                OnClaimAd(response, callback);
            });
    }

    private void OnClaimAd(IDictionary<string, object> response, Action callback)
    {
        ResponseHelper responseData = new ResponseHelper(response);

        // The ad is read before UpdateUserProgres moves the index, so the crate opened matches the
        // ad just claimed. With 2 ads watched, Ads[2] is used, then the index becomes whatever
        // numAdsWatched the reply holds.
        var ad = CurrentAd;
        if (ad.IsCrate)
        {
            ZalnoviaSingleton<CrateManager>.Get.OpenCrateRewardsFromServerResponse(
                CurrentAd.ItemGUID, "RewardedAds", response);
        }

        UpdateUserProgres(responseData);

        callback?.Invoke();
    }

    public void OnGotServerAds(IDictionary<string, object> response)
    {
        // IsLoading is cleared on a null response, so Update can ask again.
        if (response == null)
        {
            Debug.LogError("Got NULL response for Rewarded Ads Manager");
            IsLoading = false;
            return;
        }

        Debug.Log("[RewardedAdsManager] Update ads from server");

        var responseData = new ResponseHelper(response);
        var adsRewardConfig = new ResponseHelper(responseData.GetDictionary("adRewardConfig"));

        UpdateUserProgres(responseData);

        Promotion = new WTEPromotion(adsRewardConfig);

        IsReady = true;
        IsLoading = false;
        OnUpdated.Invoke();
    }

    public void UpdateUserProgres(ResponseHelper responseData)
    {
        var adsRewardProgress = new ResponseHelper(responseData.GetDictionary("adRewardProgress"));
        CurrentAdIndex = adsRewardProgress.GetInt("numAdsWatched", 0);
    }
}
