/*
 * Shows the player's name, flag count, profile picture, Facebook link state and an unread-inbox
 * icon in the top bar. It also minifies the bar when a GameModeScreen is opened and expands it
 * again on HomeScreen, using the animator bool IsMinified. OnWillTransitionIn subscribes to
 * profile changes, screen changes and Back events, then refreshes everything at once.
 * RefreshContent refreshes the player data and reveals the leaderboard button once division data
 * is ready.
 */
using UnityEngine;

public class UIPlayerBar : ZalnoviaScreenBase
{
    [SerializeField]
    private Animator m_buttonAnimator;
    
    [SerializeField]
    private Animator m_barAnimator;
        
    [SerializeField] private PlayerProfile m_playerProfile;

    [SerializeField]
    private ZalnoviaTextPro m_teamNameLabel;
    [SerializeField]
    private ZalnoviaTextPro m_flagCountLabel;
    [SerializeField]
    private ZalnoviaImage m_profilePicture;

    [SerializeField]
    private GameObject m_campaignsNotificationIcon;

    [SerializeField] 
    private GameObject m_leaderboardButton;

    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);
        
        refreshPlayerData();

        // This only ever turns the button on; nothing here turns it off again.
        if (Game.LeaderboardManager.IsDivisonDataReady())
        {
            m_leaderboardButton.SetActive(true);
        }
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        
        // When the bar appears on the home screen while still minified, the flag and any pending
        // Minify trigger are cleared without setting Expand.
        if (Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.HomeScreen && m_barAnimator.GetBool("IsMinified") == true)
        {
            m_barAnimator.enabled = true;
            m_barAnimator.ResetTrigger("Minify");
            m_barAnimator.SetBool("IsMinified", false);
        }

        SubscribeToEvent(refreshPlayerData, F1EventCode.ProfileDataChanged);
        SubscribeToEvent(ToggleMinified, ZalnoviaUIEventCode.GoToScreen);
        SubscribeToEvent(UpdateSupportNotification, ZalnoviaUIEventCode.Back);

        refreshPlayerData();
        UpdateSupportNotification();
    }

    public void ClickPLayerProfileButton()
    {
        ZalnoviaScreenManager.OpenPopup(PopupNames.PlayerProfilePopup);
    }

    private void refreshPlayerData()
    {
        UserData data = m_playerProfile.Current;

        m_teamNameLabel.text = data.UserName;
        m_flagCountLabel.text = data.FlagCount.ToString();
        m_profilePicture.sprite = m_playerProfile.ProfilePic;

        // IsLoggedIn is true when the backend reports a Facebook association.
        m_buttonAnimator.SetBool("IsLoggedIn", ZalnoviaSingleton<ZalnoviaBackend>.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eFacebook));
    }

    private void UpdateSupportNotification() {
        m_campaignsNotificationIcon.SetActive(ZalnoviaSingleton<ZalnoviaSupport>.Get.InboxUnreadMessageCount() > 0);
    }

    private void ToggleMinified(System.Enum enumType, object parameter)
    {
        UpdateSupportNotification();

        ScreenNames screenName = ScreenNames.None;
        
        // Three payload shapes are accepted: an EventPayloadGoToScreen, a bare ScreenNames, or an
        // object array whose first element is a ScreenNames. Any other shape leaves None, so the
        // animation does not change, and a null parameter throws at GetType.
        if (parameter.GetType() == typeof(EventPayloadGoToScreen))
        {
            EventPayloadGoToScreen payload = (EventPayloadGoToScreen)parameter;
            screenName = payload.m_target;
        }
        else if (parameter.GetType().IsEnum && parameter.GetType() == typeof(ScreenNames))
        {
            screenName =  (ScreenNames)parameter;
        }
        else if (parameter.GetType().IsArray)
        {
            object[] typedParam = (object[])parameter;
            screenName = (ScreenNames)typedParam[0];
        }

        // The opposite trigger is reset before a new one is set, so a queued Expand cannot undo
        // this Minify. Each branch also runs only when IsMinified is not already in the target
        // state.
        if (screenName == ScreenNames.GameModeScreen && m_barAnimator.GetBool("IsMinified") == false)
        {
            m_barAnimator.enabled = true;
            m_barAnimator.ResetTrigger("Expand");
            m_barAnimator.SetBool("IsMinified", true);
            m_barAnimator.SetTrigger("Minify");
        }
        else if (screenName == ScreenNames.HomeScreen && m_barAnimator.GetBool("IsMinified") == true)
        {
            m_barAnimator.enabled = true;
            m_barAnimator.ResetTrigger("Minify");
            m_barAnimator.SetBool("IsMinified", false);
            m_barAnimator.SetTrigger("Expand");
        }
    }

    public void ClickOpenInbox() {
        ZalnoviaSingleton<ZalnoviaSupport>.Get.ShowInbox();
    }
}
