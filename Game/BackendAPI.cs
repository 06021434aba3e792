/*
 * Wraps backend HTTP calls for the game client. Each public static method builds a string-keyed
 * payload dictionary and passes it to Game.NetworkRequest with an endpoint path, success and
 * failure callbacks, a flag and a retry count. The store calls pass kItemsRetries and
 * kPurchaseRetries in that last slot. Success handlers mostly forward the response dictionary to
 * managers reached through ZalnoviaSingleton or Game (crates, FTUE flags, leaderboards, rewarded
 * ads), and they report currency analytics. Static fields link pairs of calls: StartEasyRace
 * stores the flag that EndEasyRace consumes, and the IAP purchase methods park callbacks that
 * store events fire once, which needs SubscribeEvents to have run first.
 */
using Zalnovia.Core;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class BackendAPI
{
    // endpoints
    const string kClaimRatingReward = "api/game/claimratingreward";

    // DEBUGGING
    const string kDebugUnlockOffers = "/debug/api/user/triggersystemics";

    const string kUnlockCrateEndPoint = "api/content/unlockcrate";
    const string kOpenCrateEndPoint = "api/game/opencrate";
    /// <summary>
    /// The free-crate call shares its path with the paid crate call; only the payload differs.
    /// </summary>
    const string kOpenFreeCrateEndPoint = "api/game/opencrate";
    const string kOpenRaceCrateEndPoint = "api/game/openracecrate";
    /// <summary>
    /// These stat-editing calls all post to the same path. The stat being changed is named inside
    /// the payload built by Debug_GetUserStatdPayload, so only the stat name tells them apart.
    /// </summary>
    const string kChangeCurrencyEndPoint = "debug/api/user/updatestats";
    const string kChangeLeagueEndPoint = "debug/api/user/updatestats";
    const string kChangeFlagsEndPoint = "debug/api/user/updatestats";
    const string kChangeSeriesEndPoint = "debug/api/user/updatestats";
    const string kChangeRewardedAds = "debug/api/user/adprogress";
    const string kAddCrateRecordEndPoint = "debug/api/content/addcrate";
    const string kChangeRacePointsEndPoint = "debug/api/user/updatestats";
    const string kChangeFreeCratesEndPoint = "debug/api/content/crates/setuserfreecrates";

    // FTUE
    const string kFTUESaveStateEndPoint = "api/user/setftueflag";
    const string kFTUEClaimStarterCards = "api/game/claimstartercards";
    const string kFTUEStartEasyRace = "api/game/startftuematch";
    const string kFTUEFinishEasyRace = "api/game/endftuematch";
    /// <summary>
    /// Holds the flag of the easy race in progress. It is set by StartEasyRace and cleared by
    /// EndEasyRace, so calls must come in that order and at most one easy race can be tracked at a
    /// time.
    /// </summary>
    static string kCurrentEasyRaceFlag;

    const string kPurchaseLivery = "api/game/unlocklivery";

    const string kRewardedAdsContent = "api/user/adprogress";
    const string kRewardedAdsClaim = "api/game/claimad";

    const string kSocialAssociateRewardEndPoint = "api/game/claimsocialloginreward";
    const string kSocialTryAssociateEndPoint = "api/game/tryassociate";
    const string kSocialRecoverEndPoint = "api/user/recover";

    // store
    const int kPurchaseRetries = 3;
    const int kItemsRetries = 3;
    const string kStoreItemsEndPoint = "api/game/storecontent";
    const string kPurchaseEndPoint = "api/game/purchasestoreentry";
    const string kReceiptValidationEndPoint = "api/game/purchasestoreentry";
    const string kClaimOfferEndPoint = "/api/game/claimoffer";
    /// <summary>
    /// Pending IAP callbacks shared by PurchaseStoreItem and PurchaseOfferItem. They are fired and
    /// cleared by InvokeIAPCallbacks. A new purchase overwrites whatever is still pending.
    /// </summary>
    static Action callbackSuccess;
    static Action callbackFailure;

    public static void ClaimRatingReward()
    {
        // Sends an empty payload with no callbacks, so the caller learns nothing about the result.
        Game.NetworkRequest(kClaimRatingReward, new Dictionary<String, System.Object>(), null, null, false, 10);
    }
    public static void DebugUnlockAllOffers()
    {
        Dictionary<string, object> payload = new Dictionary<string, object>();

        // On success the whole game restarts, which reloads state after the server change.
        Game.NetworkRequest(kDebugUnlockOffers, payload, response => { Game.Restart(); }, null, false, 10);
    }


    public static void UnlockCrate(string crateRecordId, Action<IDictionary<string, object>> OnComplete)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "crateRecordId", crateRecordId }
        };

        Game.NetworkRequest(kUnlockCrateEndPoint, payload, OnComplete, null, false, 10);
    }

    public static void OpenCrate(string crateId, string crateRecordId, bool usePremium, Action<IDictionary<string, object>> OnComplete)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "crateId", crateId },
            { "recordId", crateRecordId },
            { "usePremium", usePremium }
        };

        // The analytics spend is recorded before the request is sent and whatever its outcome. It
        // is recorded only for premium opens whose record is found locally, at the record's
        // RushCost.
        if (usePremium)
        {
            var crateRecord = ZalnoviaSingleton<CrateManager>.Get.GetCrateRecord(crateRecordId);
            if (crateRecord != null)
            {
                ZalnoviaSingleton<AnalyticsCollector>.Get.CurrencySpent("Cash", crateRecord.RushCost, "CrateCooldownSkip");
            }
        }

        Game.NetworkRequest(kOpenCrateEndPoint, payload, OnComplete, null, false, 10);
    }

    public static void OpenFreeCrate(Action<IDictionary<string, object>> OnComplete)
    {
        // Both ids are sent as explicit nulls with usePremium false, on the same endpoint as
        // OpenCrate.
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "crateId", null },
            { "recordId", null },
            { "usePremium", false }
        };
        Game.NetworkRequest(kOpenFreeCrateEndPoint, payload, OnComplete, null, false, 10);
    }

    public static void OpenRaceCrate(Action<IDictionary<string, object>> OnComplete)
    {
        Dictionary<string, object> payload = new Dictionary<string, object> { };
        Game.NetworkRequest(kOpenRaceCrateEndPoint, payload, OnComplete, null, false, 10);
    }

    public static void DebugAddCrateRecord(string crateId)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "crateId", crateId }
        };

        Game.NetworkRequest(kAddCrateRecordEndPoint, payload, response =>
        {
            ResponseHelper responseHelper = new ResponseHelper(response);
            IDictionary<string, object> crateRecordDict = responseHelper.GetDictionary("crateRecord");
            // A response whose crateRecord has no "id" is treated as no crate granted and only
            // logged.
            if (crateRecordDict.ContainsKey("id"))
            {
                ZalnoviaSingleton<CrateManager>.Get.SetCrateRecordFromServerRecord(crateRecordDict);
            }
            else
            {
                Debug.LogWarning("Null crate returned - slots full?");
            }
        }, null, false, 10);
    }

    public static void Debug_ChangeSoftCurrency(int amount)
    {
        // The amount is sent as a delta, so it is added to the current balance rather than set; a
        // negative amount lowers it.
        Dictionary<string, object> payload = Debug_GetUserStatdPayload("softCurrency", amount);
        Game.NetworkRequest(kChangeCurrencyEndPoint, payload, null, null, true, 10);
    }

    public static void Debug_ChangeHardCurrency(int amount)
    {
        Dictionary<string, object> payload = Debug_GetUserStatdPayload("hardCurrency", amount);
        Game.NetworkRequest(kChangeCurrencyEndPoint, payload, null, null, true, 10);
    }

    public static void Debug_ChangeCurrentLeague(int league)
    {
        Dictionary<string, object> payload = Debug_GetUserStatdPayload("currentLeague", league);
        Game.NetworkRequest(kChangeLeagueEndPoint, payload, null, null, true, 10);
    }

    public static void Debug_ChangeSeriesFlags(int series, int flags, Action callback = null)
    {
        // The stat name carries the series number, e.g. series 2 edits "seriesFlags2". The
        // callback is invoked only on success.
        Dictionary<string, object> payload = Debug_GetUserStatdPayload("seriesFlags" + series, flags);
        Game.NetworkRequest(kChangeFlagsEndPoint, payload, response => callback?.Invoke(), null, true, 10);
    }

    public static void Debug_ChangeCurrentSeries(int newSeries)
    {
        var currentSeries = ZalnoviaSaveManager<Save>.Current.GetCurrentSeries();
        // The server takes a delta, so the target series is turned into an increment: current 3
        // and newSeries 5 give a delta of 2, and newSeries 1 gives -2.
        var actualIncrement = newSeries - currentSeries;

        Dictionary<string, object> payload = Debug_GetUserStatdPayload("currentSeries", actualIncrement);
        Game.NetworkRequest(kChangeSeriesEndPoint, payload, null, null, true, 10);
    }

    public static void Debug_ChangeRewardedAds(int adIndex)
    {
        // Builds a full progress record stamped with the current UTC time in round-trip "o"
        // format. Both timestamps are "now", numAdsWatched is set to adIndex, and the ad state is
        // empty.
        Dictionary<string,object> payload = new Dictionary<string, object>
        {
            {"adRewardProgress", new Dictionary<string, object>
                { { "userId", Game.LoginManager.UserId },
                    {"lastAdWatched", DateTime.UtcNow.ToString("o")},
                    {"numAdsWatched", adIndex},
                    {"firstAdWatchedInPeriod", DateTime.UtcNow.ToString("o")},
                    {"gameAdState", new Dictionary<string, object>() }
                }
            }
        };

        Game.NetworkRequest(kChangeRewardedAds, payload, response =>
        {
             ResponseHelper responseHelper = new ResponseHelper(response);
             // The returned progress replaces the local rewarded-ads state.
             ZalnoviaSingleton<RewardedAdsManager>.Get.UpdateUserProgres(responseHelper);
        }, null, true, 10);
    }

    public static void Debug_ChangeRacePoints(int points)
    {
        Dictionary<string, object> payload = Debug_GetUserStatdPayload("racePoints", points);
        Game.NetworkRequest(kChangeRacePointsEndPoint, payload, null, null, true, 10);
    }

    public static void Debug_ChangeFreeCrates(int numberOfCrates)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>()
        {
            {"crateCount", numberOfCrates}
        };

        Game.NetworkRequest(kChangeFreeCratesEndPoint, payload, null, null, true, 10);
    }

    /// <summary>
    /// Builds the parallel-array shape shared by the updatestats calls: one stat name in "stats"
    /// and its change at the same index in "deltas". For example, ("racePoints", 50) gives stats
    /// ["racePoints"] and deltas [50].
    /// </summary>
    static Dictionary<string, object> Debug_GetUserStatdPayload(string type, int amount)
    {
        return new Dictionary<string, object>()
        {
            { "stats", new string[] { type } },
            { "deltas", new int[] { amount } }
        };
    }

    /// <summary>
    /// Maps flag states to the strings the server expects. A state missing from this map makes the
    /// indexer in SetFTUERaceFlag throw KeyNotFoundException before any request is sent.
    /// </summary>
    static Dictionary<EFTUEFlagState, string> kFTUEStateNames = new Dictionary<EFTUEFlagState, string>()
    {
        { EFTUEFlagState.Started, "Started" },
        { EFTUEFlagState.Completed, "Completed" },
    };

    public static void SetFTUERaceFlag(string name, EFTUEFlagState state, Action onSuccess = null, Action onFailure = null)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "flagName", name },
            { "flagState", kFTUEStateNames[state] }
        };

        Game.NetworkRequest(kFTUESaveStateEndPoint, payload,
            response =>
            {
                // The response is handed to FTUE as the new flag set before onSuccess runs, so the
                // callback sees updated flags.
                Game.FTUE.SetFlagsFromServer(response);
                if(onSuccess != null)
                    onSuccess();
            },
            (retry, response) =>
            {
                if (onFailure != null)
                    onFailure();
            },
            false,
            10);
    }

    public static void ClaimFTUEStarterCards(Action onSuccess = null, Action onFailure = null)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>();
        // Unlike the other FTUE calls, this one passes true for the fourth NetworkRequest
        // argument.
        Game.NetworkRequest(kFTUEClaimStarterCards, payload,
            response =>
            {
                Game.FTUE.SetFlagsFromServer(response);
                if (onSuccess != null)
                    onSuccess();
            },
            (errorcode, msg) =>
            {
                if (onFailure != null)
                    onFailure();
            },
            true,
            10);
    }

    public static void StartEasyRace(int raceNumber, Action onSuccess = null, Action onFailure = null)
    {
        string raceFlag;
        // Only race numbers 0 and 1 map to a flag: 0 gives "EasyRace1Reward" and 1 gives
        // "EasyRace2Reward". Any other number leaves the empty string, which is rejected below.
        switch (raceNumber)
        {
            case 0:
                raceFlag = "EasyRace1Reward";
                break;
            case 1:
                raceFlag = "EasyRace2Reward";
                break;
            default:
                raceFlag = string.Empty;
                break;
        }

        if (raceFlag == string.Empty)
        {
            Debug.LogError("Missing easy race ftue flag for race: "+raceNumber);
            if (onFailure != null)
                onFailure();
            return;
        }

        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "ftueFlag", raceFlag }
        };
        // The flag is stored before the request completes and stays set even if the start request
        // fails, so EndEasyRace can still be called afterwards.
        kCurrentEasyRaceFlag = raceFlag;
        Game.NetworkRequest(kFTUEStartEasyRace, payload,
            response =>
            {
                Game.FTUE.SetFlagsFromServer(response);
                if(onSuccess != null)
                    onSuccess();
            },
            (errorcode, msg) =>
            {
                if (onFailure != null)
                    onFailure();
            },
            false,
            10);
    }

    public static void EndEasyRace(bool won, int racePoints, string[] boostsEquipped, int[] boostsUsed, Action<IDictionary<string,object>> onSuccess = null, Action onFailure = null)
    { 
        // EndEasyRace depends on a prior StartEasyRace. Without it the stored flag is null or
        // empty, and the call fails locally without contacting the server.
        string raceFlag = kCurrentEasyRaceFlag;
        if(string.IsNullOrEmpty(raceFlag))
        {
            Debug.LogError("Missing easy race ftue flag - StartEasyRace not called?");
            if (onFailure != null)
                onFailure();
            return;
        }

        // The server payload carries exactly two boost slots. Each array is checked separately and
        // any other length fails before a request is made.
        if(boostsEquipped.Length != 2)
        {
            Debug.LogError("boostsEquipped should have exactly 2 boosts");
            if (onFailure != null)
                onFailure();
            return;
        }

        if (boostsUsed.Length != 2)
        {
            Debug.LogError("boostsUsed should have exactly 2 boosts");
            if (onFailure != null)
                onFailure();
            return;
        }

        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "ftueFlag", raceFlag },
            { "won", won },
            { "boostsEquipped", boostsEquipped },
            { "boostsUsed" , boostsUsed },
            { "score", racePoints }
    };

        // The flag is cleared before sending, so a second EndEasyRace fails locally even if this
        // request fails. A new StartEasyRace is needed first.
        kCurrentEasyRaceFlag = string.Empty;
        Game.NetworkRequest(kFTUEFinishEasyRace, payload,
            response =>
            {
                // Besides FTUE flags, the same response feeds both weekly-event leaderboard
                // updates. The raw response is then passed on to onSuccess.
                Game.FTUE.SetFlagsFromServer(response);
                ResponseHelper responseHelper = new ResponseHelper(response);
                Game.LeaderboardManager.SetWeeklyEventLeaderboardFromServer(responseHelper);
                Game.LeaderboardManager.SetWeeklyEventPlayerDataFromServer(responseHelper);
                if (onSuccess != null)
                    onSuccess(response);
            },
            (errorcode, msg) =>
            {
                if (onFailure != null)
                    onFailure();
            },
            false,
            10);
    }

    public static void PurchaseLivery(string guid, Action onSuccess = null, Action onFailure = null)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "liveryId", guid }
        };
        Game.NetworkRequest(kPurchaseLivery, payload,
            response =>
            { 
                if (onSuccess != null)
                    onSuccess();
            },
            (retry, response) =>
            {
                if (onFailure != null)
                    onFailure();
            },
            false,
            10);
    }

    public static void GetAdsProgress(Action<IDictionary<string, object>> onSuccess = null, Action<int, string> onFailure = null)
    {
        // When the Game singleton does not exist, nothing is sent and neither callback runs, so
        // callers get no reply at all.
        if (ZalnoviaSingleton<Game>.Exists)
            Game.NetworkRequest(kRewardedAdsContent, null, onSuccess, onFailure, false, 10);
     }

    public static void ClaimRewardedAd(Action<IDictionary<string, object>> onSuccess, Action onFailure = null)
    {
        // The reason is set before the request so that currency changes arriving with this claim
        // are attributed to rewarded ads.
        Game.SessionState.SetCurrencyChangeReason("RewardedAds");
        Game.NetworkRequest(kRewardedAdsClaim, new Dictionary<string, object>(), onSuccess, (errorcode, msg) =>
        {
            if (onFailure != null)
                onFailure();
        }, false, 10);
    }

    public static void ClaimSocialAssociateReward(Action<IDictionary<string, object>> onSuccess, Action<int, string> onFailure = null)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>() { };
        Game.NetworkRequest(kSocialAssociateRewardEndPoint, payload, onSuccess, onFailure, true, 10);
    }

    public static void RecoverSocialAssociate(Action<IDictionary<string, object>> onSuccess = null, Action onFailure = null)
    {
        // Recovery always uses the Facebook provider's current access token, labelled "facebook".
        Dictionary<string, object> payload = new Dictionary<string, object>()
        {
            {"socialAccessToken", ZalnoviaSingleton<ZalnoviaSocial>.Get.AccessToken(ZalnoviaSocial.ESocialProvider.k_eFacebook) },
            {"socialType", "facebook"}
        };

        Game.NetworkRequest(kSocialRecoverEndPoint, payload,
            onSuccess,
            (errorCode, message) =>
            {
                if (onFailure != null)
                    onFailure();
            }, true, 10);
    }

    static IEnumerator EDITOR_DelayedFakeAssociateRewards(Action<IDictionary<string, object>> onSuccess = null)
    {
        // Waits a random 0.5 to 2.0 seconds before answering.
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2.0f));

        CarComponent[] components = Game.CardManager.EngineLibrary.dataArray;
        List<DriversData> drivers = Game.CardManager.GetAllDrivers();

        // Picks one random engine component and one random driver by index. Range with int bounds
        // excludes the upper bound, so the index stays below Length or Count.
        string partGuid = components[UnityEngine.Random.Range(0, components.Length)].Guid;
        string driverGuid = drivers[UnityEngine.Random.Range(0, drivers.Count)].Guid;
        string fakeResponse = "{\"crateRewards\":[{\"type\":0,\"itemGUID\":null,\"amount\":" + UnityEngine.Random.Range(1000, 10000) + ",\"displayIcon\":\"\"}" +
                                                "{\"type\":1,\"itemGUID\":null,\"amount\":" + UnityEngine.Random.Range(1, 5) + ",\"displayIcon\":\"\"}" +
                                                "{\"type\":3,\"itemGUID\":\"" + partGuid + "\",\"amount\":" + UnityEngine.Random.Range(1, 6) + ",\"displayIcon\":\"\"}" +
                                                "{\"type\":4,\"itemGUID\":\"" + driverGuid + "\",\"amount\":" + UnityEngine.Random.Range(1, 6) + ",\"displayIcon\":\"\"}]}";

        IDictionary<string, object> response = (IDictionary<string, object>)MiniJSON.Decode(fakeResponse);
        onSuccess(response);
    }

    #region store
    static bool kHasSubscribedEvents = false;

    public static void SubscribeEvents()
    {
        // The guard keeps handlers from being added twice, which would fire InvokeIAPCallbacks
        // twice per store event.
        if (!kHasSubscribedEvents)
        {
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseComplete += OnZalnoviaStorePurchaseSuccess;
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseHasFailed += OnZalnoviaStorePurchaseFailed;
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseIsCancelled += OnZalnoviaStorePurchaseCancelled;
            kHasSubscribedEvents = true;
        }
    }

    public static void UnsubscribeEvents()
    {
        // Removal is skipped when the store singleton does not exist. The flag is then left true,
        // so a later SubscribeEvents will not re-add handlers.
        if (kHasSubscribedEvents && ZalnoviaSingleton<ZalnoviaStore>.Exists)
        {
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseComplete -= OnZalnoviaStorePurchaseSuccess;
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseHasFailed -= OnZalnoviaStorePurchaseFailed;
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseIsCancelled -= OnZalnoviaStorePurchaseCancelled;
            kHasSubscribedEvents = false;
        }
    }

    public static void InitialiseStore(Action<IDictionary<string, object>> itemsHandler)
    {
        GetLatestStoreContent(itemsHandler);
    }

    public static void GetLatestStoreContent(Action<IDictionary<string, object>> itemsHandler)
    {
        // Failures are only logged through OnFailedToGetBackendItems, and itemsHandler is not
        // called. The last argument gives up to kItemsRetries attempts.
        Game.NetworkRequest(kStoreItemsEndPoint, null, itemsHandler, OnFailedToGetBackendItems, true, kItemsRetries);
    }

    static void OnFailedToGetBackendItems(int retryNumber, string error)
    {
        ZalnoviaCore.LogError("BackendAPI Store - Failed to get store items from the server: " + error);
    }


    public static void PurchaseStoreItem(StoreItem item, Action onSuccess = null, Action onFailure = null)
    {
        // Only IAP purchases keep the callbacks for the store events. A non-IAP purchase clears
        // any pending IAP callbacks and instead passes onSuccess and onFailure straight into its
        // own request.
        callbackSuccess = item.IsIAP ? onSuccess : null;
        callbackFailure = item.IsIAP ? onFailure : null;

        if (item.IsIAP)
        {
            ZalnoviaSingleton<IAPManager>.Get.StartIAPPurchase(item.IAPId);
        }
        else
        {
            Dictionary<String, object> payload = new Dictionary<String, object>()
            {
                 { "storeEntryId"   /*HdrToJson*/ , item.Id  },
                 { "currencyType"   /*HdrToJson*/ , item.CurrencyType  },
            };

            // The price passed to analytics is the soft price if the item is priced in soft
            // currency, otherwise the hard price if it is priced in hard currency, otherwise null,
            // in which case ReportItemPurchaseCurrencyChangeAnalytics uses the item's own price
            // fields.
            int? price = item.IsPriceSoftCurrency ? item.SoftCurrencyPrice : (item.IsPriceHardCurrency ? item.HardCurrencyPrice : (int?)null);

            Game.NetworkRequest(kPurchaseEndPoint, payload, (response) => OnPurchaseStoreItemSuccess(item, price, response, onSuccess), 
                (retry, response) =>
                {
                    if (onFailure != null)
                        onFailure();
                }, false, kPurchaseRetries);

        }
    }

    static void OnPurchaseStoreItemSuccess(StoreItem item, int? itemPurchasePrice, IDictionary<string, object> response, Action onSuccess)
    {
        // Analytics are reported first, then any crate is opened from the same response, and
        // onSuccess runs last.
        ReportItemPurchaseCurrencyChangeAnalytics(item, itemPurchasePrice);

        if (item.IsCrate)
        {
            // A missing crate definition only skips the CrateGet event; the rewards are still
            // opened from the response.
            Crate crateData = ZalnoviaSingleton<CrateManager>.Get.GetCrate(item.ItemId);
            if (crateData != null)
            {
                ZalnoviaSingleton<AnalyticsCollector>.Get.CrateGet(crateData.CrateType);
            }
            else
            {
                Debug.LogWarning("Couldn't find crate in data - not reporting Crate.Get!");
            }

            ZalnoviaSingleton<CrateManager>.Get.OpenCrateRewardsFromServerResponse(item.ItemId, "Store", response);
        }

        onSuccess?.Invoke();
    }

    public static void PurchaseOfferItem(StoreOfferItem item, Action onSuccess = null, Action onFailure = null)
    {
        callbackSuccess = item.IsIAP ? onSuccess : null;
        callbackFailure = item.IsIAP ? onFailure : null;

        if (item.IsIAP)
        {
            ZalnoviaSingleton<IAPManager>.Get.StartIAPPurchase(item.IAPId);
        }
        else
        {
            int? price = item.IsPriceSoftCurrency ? item.SoftCurrencyPrice : (item.IsPriceHardCurrency ? item.HardCurrencyPrice : (int?)null);
            // Any item not priced in soft currency is sent as "hardCurrency", including one with
            // neither price flag set.
            string currencyType = item.IsPriceSoftCurrency ? "softCurrency" : "hardCurrency";
            
            Dictionary<String, object> payload = new Dictionary<String, object>()
            {
                 { "offerId"        /*HdrToJson*/ , item.Id  },
                 { "currencyType"   /*HdrToJson*/ , currencyType  },
            };

            // Offers use the claim-offer endpoint and "offerId", whereas store entries use the
            // purchase endpoint and "storeEntryId".
            Game.NetworkRequest(kClaimOfferEndPoint, payload, (response) => OnPurchaseStoreOfferSuccess(item, price, response, onSuccess),
                (retry, response) =>
                {
                    if (onFailure != null)
                        onFailure();
                }, false, kPurchaseRetries);

        }
    }

    static void OnPurchaseStoreOfferSuccess(StoreItem item, int? itemPurchasePrice, IDictionary<string, object> response, Action onSuccess)
    {
        ReportItemPurchaseCurrencyChangeAnalytics(item, itemPurchasePrice);

        GetCrateRewardsFromOfferResponse(item, response);

        onSuccess?.Invoke();
    }

    static void GetCrateRewardsFromOfferResponse(StoreItem item, IDictionary<string, object> response)
    {
        // Only the first bundled item of type Crate is considered; any later crates in the same
        // offer are not opened here.
        bool isOfferCrateReward = false;
        string crateId = null;

        // Plain store items are ignored, so the cast to StoreOfferItem below is only reached for
        // offers.
        if (!item.IsOffer)
        {
            return;
        }

        StoreOfferItem offer = item as StoreOfferItem;
        foreach (StoreBundledItemDetails bundleItem in offer.Contents)
        {
            if (bundleItem.Type == RewardData.Type.Crate)
            {
                isOfferCrateReward = true;
                crateId = bundleItem.ID;
                break;
            }
        }

        if (isOfferCrateReward && crateId != null)
        {
            Crate crateData = ZalnoviaSingleton<CrateManager>.Get.GetCrate(crateId);
            if (crateData != null)
            {
                ZalnoviaSingleton<AnalyticsCollector>.Get.CrateGet(crateData.CrateType);
            }
            else
            {
                Debug.LogWarning("Couldn't find crate in data - not reporting Crate.Get!");
            }

            ZalnoviaSingleton<CrateManager>.Get.OpenCrateRewardsFromServerResponse(crateId, "Store", response);
        }
    }

    // Called for restore purchases
    public static void ValidateIAPReceipt(string productId, string receiptType, System.Object receiptData, Action<IDictionary<string, object>> onSuccess, Action<int, string> onFailure)
    {
        // The receipt fields are common to both branches; the identifying key added below depends
        // on whether productId maps to an offer or to a plain store entry.
        Dictionary<String, object> payload = new Dictionary<String, object>()
        {
             { "receiptType"        /*HdrToJson*/ , receiptType  },
             { "receiptData"        /*HdrToJson*/ , receiptData  },
        };

        // An offer match takes priority over a store entry. Offers are sent to the claim-offer
        // endpoint and their crate rewards are opened from the response. Store entries go to the
        // receipt validation endpoint, and no crate is opened for them.
        StoreItem storeItem = ZalnoviaSingleton<StoreManager>.Get.GetOfferByIAPId(productId);

        if (storeItem != null)
        {
            payload.Add("offerId", storeItem.Id);

            Game.NetworkRequest(kClaimOfferEndPoint, payload, (response) =>
            {
                // No override price is passed here, so the item's own configured price is reported
                // as spent.
                ReportItemPurchaseCurrencyChangeAnalytics(storeItem);
                GetCrateRewardsFromOfferResponse(storeItem, response);
                onSuccess?.Invoke(response);
            }, onFailure, false, kPurchaseRetries);
            return;
        }
        else
        {
            storeItem = ZalnoviaSingleton<StoreManager>.Get.GetItemByIAPId(productId);
            payload.Add("storeEntryId", storeItem.Id);

            Game.NetworkRequest(kReceiptValidationEndPoint, payload, (response) =>
            {
                ReportItemPurchaseCurrencyChangeAnalytics(storeItem);
                onSuccess?.Invoke(response);
            }, onFailure, false, kPurchaseRetries);
        }
    }

    /// <summary>
    /// Two independent reports are made. What was received (SoftCurrency items as "Coins",
    /// HardCurrency items as "Cash") is reported separately from what was paid. The paid amount is
    /// overridePrice when given, otherwise the item's matching price field. Items of other types
    /// report only the spend.
    /// </summary>
    static void ReportItemPurchaseCurrencyChangeAnalytics(StoreItem storeItem, int? overridePrice = null)
    {
        if (storeItem.Type == EStoreItemServerEnum.SoftCurrency)
        {
            ZalnoviaSingleton<AnalyticsCollector>.Get.CurrencyGiven("Coins", storeItem.Amount, "StoreItemPurchase");
        }
        else if (storeItem.Type == EStoreItemServerEnum.HardCurrency)
        {
            ZalnoviaSingleton<AnalyticsCollector>.Get.CurrencyGiven("Cash", storeItem.Amount, "StoreItemPurchase");
        }

        if (storeItem.IsPriceSoftCurrency)
        {
            ZalnoviaSingleton<AnalyticsCollector>.Get.CurrencySpent("Coins", overridePrice == null ? storeItem.SoftCurrencyPrice : (int)overridePrice, "StoreItemPurchase");
        }
        else if (storeItem.IsPriceHardCurrency)
        {
            ZalnoviaSingleton<AnalyticsCollector>.Get.CurrencySpent("Cash", overridePrice == null ? storeItem.HardCurrencyPrice : (int)overridePrice, "StoreItemPurchase");
        }
    }
    static void EditorDebugReceiptValidation(string productId)
    {
        Debug.Log("Editor IAP - Purchase Complete - Debugging receipt validation");
        // The product id, wrapped in a dictionary, stands as the receipt data and is sent under
        // the receipt type "zalnoviaReceipt".
        Dictionary<String, object> payload = new Dictionary<String, object>()
        {
             { "productId"        /*HdrToJson*/ , productId  }
        };
        BackendAPI.ValidateIAPReceipt(productId, "zalnoviaReceipt", payload, (response) => {
            Debug.Log("Editor IAP - Receipt Validation Success");
            // The outcome is routed into the same one-shot callbacks that store events use, so
            // pending purchase callbacks fire as if the store had reported.
            InvokeIAPCallbacks(true);
        }, (indexer, text) => {
            Debug.Log("Editor IAP - Receipt Validation Failure");
            OnZalnoviaStorePurchaseFailed();
        });
    }

    static void OnZalnoviaStorePurchaseSuccess(string productId, bool isSale)
    {
        Debug.Log("Store - OnZalnoviaStorePurchaseSuccess");
        // The product id and sale flag are ignored; whatever callbacks the last purchase parked
        // are the ones fired.
        InvokeIAPCallbacks(true);
    }

    static void OnZalnoviaStorePurchaseFailed()
    {
        Debug.Log("Store - OnZalnoviaStorePurchaseFailed");
        InvokeIAPCallbacks(false);
    }

    static void OnZalnoviaStorePurchaseCancelled()
    {
        Debug.Log("Store - OnZalnoviaStorePurchaseCancelled");
        // A cancellation is reported to callers the same way as a failure.
        InvokeIAPCallbacks(false);
    }

    static void InvokeIAPCallbacks(bool isSuccess)
    {
        if (isSuccess)
        {
            callbackSuccess?.Invoke();
        }
        else
        {
            callbackFailure?.Invoke();
        }

        // Both callbacks are cleared after either outcome, so each purchase fires at most one
        // callback once, and later store events with nothing pending do nothing.
        callbackSuccess = null;
        callbackFailure = null;
    }
    #endregion
}
