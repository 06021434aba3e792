/*
 * Popup with three states chosen by its data: idle prompts a Facebook connection, success shows
 * the current player's stats with a crate to collect, and conflict shows the other account's stats
 * read from the server response. OnDataReceived picks the animator trigger for the state. In the
 * conflict state, recovering opens a loading popup, waits briefly, associates with the conflicting
 * token, reports analytics and restarts the game, while cancelling only closes the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class UISocialLoginPopup : ZalnoviaPopupBase<UISocialLoginPopup.Data>
{
    public enum ELoginState
    {
        Idle,
        Success,
        Conflict
    }

    /// <summary>
    /// Data that the Login Popup uses. Describe which state we want the popup to show, and if we want to show the Conflict State, we need to pass the response.
    /// </summary>
    /// <seealso cref="ZalnoviaPopupData" />
    public class Data : ZalnoviaPopupData
    {
        /// <summary>
        /// Response and token default to null; only the success path (crate rewards) and the
        /// conflict path (user info and recovery) read them.
        /// </summary>
        public Data(ELoginState state, IDictionary<string, object> response = null, string conflictAccessToken = null)
            : base(LocalisationKeys.None, LocalisationKeys.None)
        {
            State = state;
            Response = response;
            ConflictAccessToken = conflictAccessToken;

        }

        public ELoginState State { get; protected set; }

        public IDictionary<string, object> Response { get; protected set; }

        public string ConflictAccessToken { get; protected set; }
    }

    [Header("Connect To Facebook")]
    [SerializeField]
    private Sprite m_defaultPlayerPicture = null;

    [SerializeField]
    private Animator m_animator = null;

    [SerializeField]
    [Header("Player Profile")]
    private ZalnoviaImage m_profilePicture = null;

    [SerializeField]
    private ZalnoviaTextPro m_userName = null;

    [SerializeField]
    private ZalnoviaTextPro m_flags = null;

    [SerializeField]
    private ZalnoviaTextPro m_softCurrency = null;

    [SerializeField]
    private ZalnoviaTextPro m_premiumCurrency = null;

    [SerializeField]
    [Header("EDITOR DEBUG")]
    private bool m_editorDebugSuccess = false;

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        // Each state fires its own animator trigger: Login, Success or Conflict.
        if (m_data.State == ELoginState.Idle)
        {
            // Play Idle Animation (Login)
            m_animator.SetTrigger("Login");
        }
        else if (m_data.State == ELoginState.Success)
        {
            ShowLoginSuccessState();
        }
        else if (m_data.State == ELoginState.Conflict)
        {
            ShowLoginConflictState();
        }
    }

    public override void OnBackButton()
    {
        if (m_data.State != ELoginState.Success)
        {
            // Only if we are not in Success popup can we trigger the back button (i.e: if the user succeeds in logging in)
            base.OnBackButton();
        }
    }

    public void ConnectToFacebook()
    {
        Game.LoginManager.StartAssociateWithUI();
    }

    public void CollectLoginCrate()
    {
        // Closes first, then opens the Epic crate's rewards from the stored server response under
        // the tag "SocialAssociate".
        Close();

        Crate crate = ZalnoviaSingleton<CrateManager>.Get.GetCrate(Crate.Type.Epic);
        ZalnoviaSingleton<CrateManager>.Get.OpenCrateRewardsFromServerResponse(crate.GUID, "SocialAssociate", m_data.Response);
    }

    public void ConflictResolveCancelLogin()
    {
        Close();
    }

    public void ConflictResolveRecover()
    {
        // The loading popup stays up through the delay and the restart that follows.
        ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);
        StartCoroutine(DelayedResolveConflict());
    }

    private IEnumerator DelayedResolveConflict()
    {
        // WaitForSeconds uses scaled time, so this 0.6 second delay stretches if Time.timeScale is
        // below 1.
        yield return new WaitForSeconds(0.6f);

        // Both IDs are read before the association call, so the analytics event gets the values
        // from before it.
        string localZalnoviaId = ZalnoviaSaveManager<Save>.Current.GetZalnoviaId();
        string recoveredZalnoviaId = Game.LoginManager.UserId;

        GameLoginManager.ShouldClaimSocialReward = false;
        Game.LoginManager.AssociateWithTokenCurrentConflict(m_data.ConflictAccessToken);
        ZalnoviaSingleton<AnalyticsCollector>.Get.AccountRecovered(localZalnoviaId, recoveredZalnoviaId);

        // Restarting comes last, after association and analytics have been sent.
        Game.Restart();
    }

    private void ShowLoginSuccessState()
    {
        m_animator.SetTrigger("Success");
        ShowCurrentUserInfo();
    }

    private void ShowLoginConflictState()
    {
        IDictionary<string, object> response = m_data.Response;
        // With no response passed, a locally built dictionary of the same shape is used, so the
        // reads below find a newUser entry with every key. Its currencies are random, in [5000,
        // 1000000) and [0, 1000).
        if (response == null)
        {
            response = new Dictionary<string, object>
            {
                {"newUser", new Dictionary<string, object>
                    {
                        {"zalnoviaId", string.Empty},
                        {"socialName", "Fake Fakerton"},
                        {"softCurrency", UnityEngine.Random.Range(5000, 1000000)},
                        {"hardCurrency", UnityEngine.Random.Range(0, 1000)},
                        {"seriesFlags", new List<int>{10,3,0,0,0,0,0}},
                    }
                }
            };
        }

        ResponseHelper responseObject = new ResponseHelper(response);
        ResponseHelper newUserObject = new ResponseHelper(responseObject.GetDictionary("newUser"));

        // Missing keys fall back to an empty name and zero currencies.
        string socialName = newUserObject.GetString("socialName", string.Empty);
        int softCurrency = newUserObject.GetInt("softCurrency", 0);
        int premiumCurrency = newUserObject.GetInt("hardCurrency", 0);
        // Flags are the sum of the seriesFlags list; for example, {10,3,0,0,0,0,0} gives 13.
        int flags = newUserObject.GetList<int>("seriesFlags").Sum();

        ShowUserInfo(socialName, flags, softCurrency, premiumCurrency);

        m_animator.SetTrigger("Conflict");
    }

    private void ShowCurrentUserInfo()
    {
        string userName = Game.SessionState.PlayerName;
        int softCurrency = Game.SessionState.SoftCurrency;
        int premiumCurrency = Game.SessionState.PremiumCurrency;
        int flags = Game.SessionState.GetTotalFlags();

        ShowUserInfo(userName, flags, softCurrency, premiumCurrency);
    }

    private void ShowUserInfo(string userName, int flags, int softCurrency, int premiumCurrency)
    {
        m_userName.text = userName;
        // N0 adds group separators and no decimals; for example, 12500 shows as 12,500 in an
        // English culture.
        m_flags.text = flags.ToString("N0");
        m_softCurrency.text = softCurrency.ToString("N0");
        m_premiumCurrency.text = premiumCurrency.ToString("N0");

        string fbId = string.Empty;

        fbId = ZalnoviaSingleton<ZalnoviaSocial>.Get.FBLocalUserID;

        // Both the success and conflict states fetch the local Facebook user's picture, not one
        // from the response. The picture arrives through a callback; if the texture is null, a
        // warning is logged and the previous sprite stays.
        ZalnoviaSingleton<Game>.Get.GetFacebookProfilePic(fbId, texture =>
        {
            if (texture == null)
            {
                Debug.LogWarning("No Facebook profile picture found...");
            }
            else
            {
                // The sprite covers the whole texture with a centred pivot at (0.5, 0.5).
                m_profilePicture.sprite = Sprite.Create(texture,
                    new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
            }
        });
    }
}
