/*
 * After a server login, brings the game up to date with the server and handles linking a social
 * account to the backend account. SyncServer makes sure content is cached, fetching it first and
 * re-entering itself if not. It then requests the player sync, and OnSyncSuccess hands the
 * response to the game managers. A 406 failure refetches content and retries, up to a limit; any
 * other failure raises a boot-sync-failed event. Social login events lead to association, which
 * either claims a reward or handles a conflict. A Google Play Games conflict switches accounts and
 * restarts the game, while other providers get a conflict popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class GameLoginManager : LoginManager
{
    /// <summary>
    /// m_syncRetries goes up before each sync request. On a 406 failure a retry runs only while the
    /// count is below this limit. Trace: 1 then retry, 2 then retry, 3 then stop, so at most three
    /// sync requests are made.
    /// </summary>
    private const int kMaxSyncRetries = 3;

    /// <summary>
    /// Set to false when a sync starts and true only at the end of OnSyncSuccess, so it stays false
    /// after a failed sync.
    /// </summary>
    public bool IsReady { get; protected set; }
    /// <summary>
    /// Set on the first successful sync and never cleared in this class.
    /// </summary>
    public bool HasSynced { get; protected set; }

    /// <summary>Called when the network sync is complete. Whether failed or not.</summary>
    public Action OnSyncComplete { get; protected set; }
    /// <summary>
    /// True only while the api/game/sync request is outstanding, not while content is being
    /// fetched. Both success and failure clear it.
    /// </summary>
    private bool m_isSyncing;
    private int m_syncRetries;

    /// <summary>
    /// Remembered from the last non-Google-Play conflict so AssociateWithTokenCurrentConflict can
    /// reuse it.
    /// </summary>
    private ZalnoviaSocial.ESocialProvider m_currentConflictedProvider;

    /// <summary>
    /// Static, so it is shared by every instance. The Google Play account switch and recovery set
    /// it to false, and nothing here sets it back to true.
    /// </summary>
    public static bool ShouldClaimSocialReward = true;

    /// <summary>
    /// The backend is built with an empty list of offline request caches.
    /// </summary>
    protected override ZalnoviaBackend_RESTAPI CreateZalnoviaBackend(string hostUrl)
    {
        return new ZalnoviaBackend_RESTAPI(HostType, hostUrl, new List<IOfflineRequestCache>(), string.Empty);
    }

    /// <summary>
    /// The base login handling runs first. Any cohort-driven cache clear happens before SyncServer,
    /// which checks IsContentCached to decide whether to fetch content first.
    /// </summary>
    protected override void OnServerLoginSuccess(bool isNewUser, IDictionary<string, object> loginResponse)
    {
        base.OnServerLoginSuccess(isNewUser, loginResponse);
        var response = new ResponseHelper(loginResponse);

        // Check if the server has made any change to the player's cohorts.
        if (response.ContainsKey("userCohortsChanged"))
        {
            // A missing key and a false value both leave the cache alone.
            var userCohortsChanged = response.GetBool("userCohortsChanged");
            if (userCohortsChanged)
            {
                // Clear the cached content.
                Game.ContentManager.ClearCache();
            }
        }

        SyncServer();
    }

    /// <summary>
    /// Both callbacks are optional, and the request sends no payload.
    /// </summary>
    public void SyncPlayerInfo(Action<IDictionary<string, object>> onSuccess = null, Action<int, string> onFailure = null)
    {
        // Quiet: a failed sync is reported by OnSyncFailure, not by the generic error popup.
        Game.NetworkRequest("api/game/sync", null, onSuccess, onFailure, true);
    }

    /// <summary>Synchronizes the game with the server state. (E.g. Content, Cards, Crates, FTUE, etc).</summary>
    public void SyncServer()
    {
        // Calls made while a sync request is in flight are dropped rather than queued.
        if (m_isSyncing)
            return;

        IsReady = false;

        var contentManager = Game.ContentManager;
        Debug.Log("[GameLoginManager] - Sync Server. IsContentCached: " + contentManager.IsContentCached);
        
        // When content is not cached, SyncServer is passed as the success callback so it runs
        // again once content arrives. No failure callback is given, so nothing here reacts if that
        // fetch fails.
        if (contentManager.IsContentCached)
        {
            contentManager.SetStateFromCache();
            m_isSyncing = true;
            // The retry count is reset when a sync completes, so it covers one sync and its retries.
            ++m_syncRetries;
            SyncPlayerInfo(OnSyncSuccess, OnSyncFailure);
        }
        else
        {
            contentManager.RetrieveLatestContent(SyncServer, null);
        }
    }

    /// <summary>
    /// Clears the sync state first and then updates each manager. IsReady is set only after every
    /// manager has been updated, and OnSyncComplete is invoked last.
    /// </summary>
    private void OnSyncSuccess(IDictionary<string, object> response)
    {
        Debug.Log($"[GameLoginManager] OnSyncSuccess, update data across the game...");
        var data = new ResponseHelper(response);
        
        m_isSyncing = false;
        m_syncRetries = 0;
        HasSynced = true;

        // Update the collected cards and card inventory.
        Game.CardManager.SetDeckFromServer(response);
        
        // Update the owned and available number of crates.
        CrateManager.Get.SetRecordsFromServer(response);
        
        // FTUE, leaderboard and store updates take the ResponseHelper wrapper, while the other
        // managers take the raw dictionary.
        Game.FTUE.SetFlagsFromServer(data, true);
        Game.LeaderboardManager.SetPendingEventPrizesFromServer(data);
        Game.LeaderboardManager.SetWeeklyEventDataFromServer(data);
        Game.LeaderboardManager.SetWeeklyEventPlayerDataFromServer(data);
        LiveriesManager.Get.UpdateFromServer(response);
        StoreManager.Get.UpdateOffersFromServer(data);

        // The indexer needs the rewardedAd key to be present. A value that is not a dictionary is
        // passed on as null.
        RewardedAdsManager.Get.OnGotServerAds(response["rewardedAd"] as IDictionary<string, object>);

        IsReady = true;
        Debug.Log("[GameLoginManager] OnSyncSuccess done");
        OnSyncComplete?.Invoke();
    }

    private void OnSyncFailure(int status, string message)
    {
        m_isSyncing = false;
        // Only a 406 status within the retry limit refetches content, which then calls SyncServer
        // again.
        if (status == 406 && m_syncRetries < kMaxSyncRetries)
            Game.ContentManager.RetrieveLatestContent(SyncServer, null);
        else
        {
            Debug.Log($"[GameLoginManager] OnSyncFailure. Status={status}, Retries={m_syncRetries}, stopping boot...");
            // Resetting the count lets a later sync start from zero.
            m_syncRetries = 0;
            // OnSyncComplete is not invoked on this path; the failure is reported only through the
            // global event.
            EventRouter.Global.RouteEvent(GameEventCode.Network_BootSyncFailed);
        }
    }

    /// <summary>
    /// Opens the loading popup. Removing each handler before adding it keeps exactly one
    /// subscription. An existing Facebook login goes straight to the success handler; otherwise a
    /// login starts after 0.2 seconds.
    /// </summary>
    public void StartAssociateWithUI()
    {
        ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);

        ZalnoviaSocial.NetworkLogInSuccess -= ZalnoviaSocial_NetworkLogInSuccess;
        ZalnoviaSocial.NetworkLogInSuccess += ZalnoviaSocial_NetworkLogInSuccess;
        ZalnoviaSocial.NetworkLogInFail -= ZalnoviaSocial_NetworkLogInFail;
        ZalnoviaSocial.NetworkLogInFail += ZalnoviaSocial_NetworkLogInFail;

        if(ZalnoviaSocial.Get.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eFacebook))
        {
            ZalnoviaSocial_NetworkLogInSuccess(ZalnoviaSocial.ESocialProvider.k_eFacebook);
        }
        else
        {
            StartCoroutine(DelayedFacebookLogin());
        }
    }

    public void SetupLoginSuccessListener()
    {
        // Adds both handlers without removing them first, so calling this more than once
        // subscribes the handlers more than once.
        ZalnoviaSocial.NetworkLogInSuccess += ZalnoviaSocial_NetworkLogInSuccess;
        ZalnoviaSocial.NetworkLogInFail += ZalnoviaSocial_NetworkLogInFail;
    }

    private IEnumerator DelayedFacebookLogin()
    {
        // WaitForSeconds counts scaled game time.
        yield return new WaitForSeconds(0.2f);
        ZalnoviaSocial.Get.LogIn(ZalnoviaSocial.ESocialProvider.k_eFacebook, false);
    }

    /// <summary>
    /// While the FTUE Facebook overlay is open, the handler returns with its subscriptions still in
    /// place, so a later login event is handled again.
    /// </summary>
    private void ZalnoviaSocial_NetworkLogInSuccess(ZalnoviaSocial.ESocialProvider provider)
    {
        if (Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUELoginWithFacebook))
            return;

        // The login handlers unsubscribe themselves, so each login attempt is handled once.
        ZalnoviaSocial.NetworkLogInSuccess -= ZalnoviaSocial_NetworkLogInSuccess;
        ZalnoviaSocial.NetworkLogInFail -= ZalnoviaSocial_NetworkLogInFail;

        AssociateSuccess -= LoginManager_AssociateSuccess;
        AssociateSuccess += LoginManager_AssociateSuccess;
        AssociateConflict -= LoginManager_AssociateConflict;
        AssociateConflict += LoginManager_AssociateConflict;

        Debug.Log($"{provider.ToString()} is logged in = {ZalnoviaSocial.Get.IsLoggedIn(provider)} - is associated = {ZalnoviaBackend.Get.CheckAssociation(provider)}");
        // Associates only when the provider is logged in but not yet associated. Otherwise there
        // is nothing to do, so the popup closes.
        if (ZalnoviaSocial.Get.IsLoggedIn(provider) && !ZalnoviaBackend.Get.CheckAssociation(provider))
        {
            Game.LoginManager.Associate(provider);
        }
        else
        {
            ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
        }
    }

    private void ZalnoviaSocial_NetworkLogInFail(ZalnoviaSocial.ESocialProvider provider)
    {
        // Failure also unsubscribes both handlers and closes the loading popup.
        ZalnoviaSocial.NetworkLogInSuccess -= ZalnoviaSocial_NetworkLogInSuccess;
        ZalnoviaSocial.NetworkLogInFail -= ZalnoviaSocial_NetworkLogInFail;

        Debug.LogWarning("ZalnoviaSocial_NetworkLogInFail");
        ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
    }

    private void LoginManager_AssociateSuccess(ZalnoviaSocial.ESocialProvider provider, IDictionary<string, object> response)
    {
        // Only a Facebook association with ShouldClaimSocialReward set claims a reward. Every
        // other case just closes the popup.
        if (provider == ZalnoviaSocial.ESocialProvider.k_eFacebook)
        {
            if (ShouldClaimSocialReward)
            {
                // The loading popup is closed in OnGotAssociateRewards once the claim completes.
                ClaimAssociationReward(OnGotAssociateRewards);
            }
            else
            {
                ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
            }
        }
        else
        {
            ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
        }
    }

    /// <summary>
    /// The response is null when the claim failed, and the popup still opens in the Success state.
    /// </summary>
    private void OnGotAssociateRewards(IDictionary<string, object> response)
    {
        ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
        UISocialLoginPopup.Data data = new UISocialLoginPopup.Data(UISocialLoginPopup.ELoginState.Success, response);
        ZalnoviaScreenManager.OpenPopup(PopupNames.SocialLoginPopup, data);
    }

    private void LoginManager_AssociateConflict(ZalnoviaSocial.ESocialProvider provider, IDictionary<string, object> response, string newAccessToken)
    {
        // Google Play Games switches to the other account without asking. Every other provider
        // gets a conflict popup carrying the new access token.
        if(provider == ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices)
        {
            // Don't show popup - we've been notified of GPG Account. It's Google Play - there are no backups. We would snatch the current users data away - dangerous. Lets just flip to that account when we log in
            string prevId = ZalnoviaSaveManager<Save>.Current.GetZalnoviaId();
            string newUserId = Game.LoginManager.UserId;

            // The reward is suppressed only when the account actually changes; with equal ids the
            // flag keeps its value.
            if (prevId != newUserId)
            {
                ShouldClaimSocialReward = false;
            }

            // The token is set and the recovery is logged before the restart.
            Game.LoginManager.AssociateWithToken(newAccessToken, provider);
            AnalyticsCollector.Get.AccountRecovered(prevId, newUserId);
            Game.Restart();
        }
        else
        {
            ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
            UISocialLoginPopup.Data data = new UISocialLoginPopup.Data(UISocialLoginPopup.ELoginState.Conflict, response, newAccessToken);
            m_currentConflictedProvider = provider;
            ZalnoviaScreenManager.OpenPopup(PopupNames.SocialLoginPopup, data);
        }
    }

    public void ClaimAssociationReward(Action<IDictionary<string, object>> callback)
    {
        // Wraps the backend call so the caller's callback always runs, getting the response or
        // null.
        BackendAPI.ClaimSocialAssociateReward(
            (response) => { OnClaimAssociateSuccess(response, callback); },
            (errorCode, message) => { OnClaimAssociateFail(errorCode, message, callback); });
    }

    private void OnClaimAssociateSuccess(IDictionary<string, object> response, Action<IDictionary<string, object>> callback)
    {
        // Records an Epic crate gained in analytics.
        AnalyticsCollector.Get.CrateGet(Crate.Type.Epic); //Special case where we GET a crate without having an Idle Axle for it

        callback?.Invoke(response);
    }

    private void OnClaimAssociateFail(int errorCode, string message, Action<IDictionary<string, object>> callback)
    {
        Debug.LogError("Error claiming associate reward from server: " + errorCode + " : " + message);
        // Passing null lets the caller still close its popup.
        callback?.Invoke(null);
    }

    // recovery
    public void AssociateIfExists(ZalnoviaSocial.ESocialProvider provider, Action onSuccess, Action onFail)
    {
        // An empty or missing token calls onFail. A valid token adopts that account with the
        // reward turned off and then syncs. onSuccess runs only after a successful sync.
        BackendAPI.RecoverSocialAssociate((response) => {
            var accessToken = response["accessToken"] as string;
            if (string.IsNullOrEmpty(accessToken))
            {
                onFail();
                return;
            }
            //we don't want this login, but the account based off the social key
            ShouldClaimSocialReward = false;

            AssociateWithToken(accessToken, provider);
            // Because onReloginComplete sets OnSyncComplete to null, it drops every subscriber. A
            // failed sync never invokes it, so the handler stays attached.
            OnSyncComplete += () => onReloginComplete(onSuccess);
            SyncServer();
        }, onFail);
    }

    public void AssociateWithToken(string accessToken, ZalnoviaSocial.ESocialProvider provider)
    {
        // Sets the backend token first, then reports the association through the base
        // OnAssociateSuccess with a dictionary holding only the token.
        ZalnoviaSingleton<ZalnoviaBackend>.Get.SetToken(accessToken);

        var data = new Dictionary<string, object>()
        {
            { "accessToken", accessToken }
        };

        OnAssociateSuccess(provider, data);
    }

    private void onReloginComplete(Action onSuccess)
    {
        OnSyncComplete = null;
        onSuccess?.Invoke();
    }

    public void AssociateWithTokenCurrentConflict(string dataConflictAccessToken)
    {
        // Uses the provider stored by the last conflict popup, or the enum's default value if no
        // conflict has occurred.
        AssociateWithToken(dataConflictAccessToken, m_currentConflictedProvider);
    }
}
