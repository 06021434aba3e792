/*
 * Settings panel that loads the volume and temperature-unit values when shown, then sends changes
 * back through global events and the save file. It also switches race-only controls, shows a
 * two-line debug string and sets the support unread badge. The temperature listener is added on
 * transition in and removed on transition out, so it is only attached while the panel is open.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISettingsPopup : ZalnoviaScreenBase
{
    private const string kTermsOfServiceURL = "http://www.studio.example/terms-of-service/";
    private const string kPrivacyPolicyURL = "http://www.studio.example/privacy/";
    private const string kCreditsAndLegalURL = "http://www.studio.example/f1-manager-credits/";

    [SerializeField]
    private ZalnoviaSlider m_musicSlider = null;

    [SerializeField]
    private ZalnoviaSlider m_sfxSlider = null;

    [SerializeField]
    private ZalnoviaToggle m_temperature = null;

    [SerializeField]
    private ZalnoviaTextPro m_debugInfo = null;

    [Header("Race Specific")]
    [SerializeField]
    private GameObject[] m_showOnRace = null;

    [SerializeField]
    private GameObject[] m_hideOnRace = null;

    [Header("Components")]
    [SerializeField]
    private NotificationBadge m_supportNotifications = null;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // The controls are filled before the temperature listener is added below, so any change
        // notification raised by setting isOn here does not reach the save handler.
        m_musicSlider.value = ZalnoviaAudioManager.MusicVolume;
        m_sfxSlider.value = ZalnoviaAudioManager.SFXVolume;
        m_temperature.isOn = ZalnoviaSaveManager<Save>.Current.m_useCelcius;

        m_temperature.onValueChanged.AddListener(OnTemperatueValueChanged);

        ShowDebugInfo();

        // A non-null Game.Race counts as being in a race, so objects in m_showOnRace are visible
        // only during a race and those in m_hideOnRace only outside one.
        bool isRace = Game.Race != null;

        foreach (var go in m_showOnRace)
        {
            go.SetActive(isRace);
        }

        foreach (var go in m_hideOnRace)
        {
            go.SetActive(!isRace);
        }

        UpdateSupportNotifications();
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        m_temperature.onValueChanged.RemoveListener(OnTemperatueValueChanged);
    }

    private void ShowDebugInfo()
    {
        string zalnoviaId = ZalnoviaSaveManager<Save>.Current.GetZalnoviaId();
        string vigId = ZalnoviaSingleton<ZalnoviaSocial>.Get.PlayerUser.FacebookID;
        string appVersion = ZalnoviaBackend_RESTAPI_Helpers.GetSafeAppVersion();
        string cloudDataVersion = Game.LoginManager.DataVersion.ToString();

        // A null or empty social ID is shown as N/A, so the second debug line never ends in a bare
        // dash.
        if (string.IsNullOrEmpty(vigId))
        {
            vigId = "N/A";
        }

        // Layout is "appVersion - cloudDataVersion" on the first line and "zalnoviaId - socialId"
        // on the second.
        m_debugInfo.text = string.Format("{0} - {1}\n{2} - {3}", appVersion, cloudDataVersion, zalnoviaId, vigId);
    }

    public void ShowTermsOfService()
    {
        Application.OpenURL(kTermsOfServiceURL);
    }

    public void ShowPrivacyPolicy()
    {
        Application.OpenURL(kPrivacyPolicyURL);
    }

    public void ShowCreditsAndLegal()
    {
        Application.OpenURL(kCreditsAndLegalURL);
    }

    public void CopyDebugInfoToClipboard()
    {
    }

    /// <summary>
    /// Volume is not set directly here; the slider value travels as a global audio event, and the
    /// same holds for SFX below.
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.SetMusicVolume, volume);
    }

    public void SetSFXVolume(float volume)
    {
        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.SetSFXVolume, volume);
    }

    /// <summary>
    /// Each toggle change writes the Celsius flag, saves immediately and then routes
    /// TemperatureUnitsChanged, so code listening for that event sees the already-saved value.
    /// </summary>
    private void OnTemperatueValueChanged(bool value)
    {
        ZalnoviaSaveManager<Save>.Current.m_useCelcius = value;
        SaveManager.Save();
        EventRouter.Global.RouteEvent(F1EventCode.TemperatureUnitsChanged);
    }

    public void ShowZalnoviaSupportUI()
    {
        ZalnoviaSingleton<ZalnoviaSupport>.Get.ShowFAQ();
    }

    /// <summary>
    /// Settings closes before the forfeit popup opens, so the two are not open together.
    /// </summary>
    public void OpenForfeit()
    {
        Close();
        ZalnoviaScreenManager.OpenPopup(PopupNames.RaceForfeitPopup);
    }

    /// <summary>
    /// Unity calls this on both pause and resume, and the unread count is re-read each time.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        UpdateSupportNotifications();
    }

    public void UpdateSupportNotifications()
    {
        m_supportNotifications.Count = ZalnoviaSingleton<ZalnoviaSupport>.Get.InboxUnreadMessageCount();
    }
}
