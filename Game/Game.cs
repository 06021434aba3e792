/*
 * Boots and runs the app as a single persistent component. Awake collects the manager components
 * under this object, creates the platform singletons and subscribes to boot events; Start launches
 * BootSequence, which steps through the splash, connectivity, backend login, login sync, store
 * readiness and loadout loading before FinishBoot picks the first screen and IsLoaded turns true.
 * Update polls reachability every frame to raise online and offline events and popups.
 * NetworkRequest wraps every backend call and passes each successful response through
 * ParseResponseForUserAndServerTime, which keeps server time, profile, cohorts and other server
 * state current. When the server account differs from the local one, it wipes local data and can
 * force Restart. Static properties expose this instance's serialized references to the rest of the
 * game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuaroLia;
using Zalnovia.Core.UDP;
using UnityEngine;
using UnityEngine.Audio;

public class Game : ZalnoviaSingleton<Game>
{
    /// <summary>
    /// Each stage is a distinct power of two so stages can be combined as bit flags, with None as
    /// the empty set.
    /// </summary>
    [Flags]
    public enum GameState
    {
        None = 0,
        Prototype = 1,
        Alpha = 2,
        Beta = 4,
        Soft = 8,
        Global = 16,
        PL1 = 32,
        PL2 = 64,
    }

    /// <summary>
    /// Save slot name used when loading, resetting and wiping the local save in Create_SaveSystem,
    /// ParseResponseForUserAndServerTime and ProcessCommandLineArgs.
    /// </summary>
    public const string k_saveName = "save";
    public const string k_socialRefused = "SocialRefused";
    private const string k_hasLoggedIntoFB = "HasLoggedIntoFB";
    private const int k_numSessionsBetweenFacebookPrompts = 10;

    /// <summary>
    /// Read by other code through the static State property.
    /// </summary>
    [SerializeField] private GameState m_gameState = GameState.Beta;

    [SerializeField] private TargetFrameRate m_targetFrameRate;
    /// <summary>
    /// ThirtyFramesPerSecond is the first member, so a field left at its default value gives 30 fps
    /// in SetFramerate.
    /// </summary>
    public enum TargetFrameRate
    {
        ThirtyFramesPerSecond,
        SixtyFramesPerSecond,
        FiveFramesPerSecond
    }

    /// <summary>
    /// Waited after the splash screen is ready, using WaitForSeconds, which runs on scaled time and
    /// so stalls while Time.timeScale is 0.
    /// </summary>
    [SerializeField] private float m_splashScreenDuration = 0.5f;

    [SerializeField] private ScreenNamesClass m_splashScreen = new ScreenNamesClass(ScreenNames.SplashScreen);
    [SerializeField] private ScreenNamesClass m_loadingScreen = new ScreenNamesClass(ScreenNames.BootScreen);
    /// <summary>
    /// Screen shown when boot finishes; ScreenNames.None makes FinishBoot skip navigation.
    /// </summary>
    [SerializeField] private ScreenNamesClass m_postLoadScreen = new ScreenNamesClass(ScreenNames.HomeScreen);

    /// <summary>
    /// Reset at the start of BootSequence and advanced by five NextStep calls as boot stages
    /// complete.
    /// </summary>
    [SerializeField] private ProgressAsset m_bootProgress;
    [SerializeField] private FTUEManager m_ftue = null;

    [SerializeField] private bool m_fakeOffline = false;

    [Header("UI")]
    [SerializeField] private GameObject m_zalnoviaUI;
    /// <summary>
    /// Destroyed once the boot screen is up, so the scene splash covers the gap until the UI
    /// screens take over.
    /// </summary>
    [SerializeField] private GameObject m_sceneSplashScreen;

    [Header("Popups")]

    [SerializeField] private UIPopupSettings m_offlinePopup;
    /// <summary>
    /// Offline popup for use before IsLoaded, shown by CheckInternetConnectivity and
    /// CheckOnlineStatus.
    /// </summary>
    [SerializeField] private UIPopupSettings m_offlineBootPopup;

    [SerializeField] private UIPopupSettings m_serverErrorPopup;
    /// <summary>
    /// Chosen over m_serverErrorPopup while IsLoaded is false, and always used by OnBootSyncFailed.
    /// </summary>
    [SerializeField] private UIPopupSettings m_serverErrorBootPopup;

    [SerializeField] private UIPopupSettings m_upgradeRequiredPopup;

    [SerializeField] private UIPopupSettings m_matchmakingFailedPopup;
    [SerializeField] private UIPopupSettings m_matchDisconnectionPopup;

    /// <summary>
    /// Replaces either server error popup when the failed request's status code equals the
    /// backend's banned code.
    /// </summary>
    [SerializeField] private UIPopupSettings m_userBannedPopup;

    [Header("Audio")]

    [SerializeField] private ZalnoviaAudioManager m_audioManager;
    [SerializeField] private AudioMixer m_masterAudioMixer = null;
    /// <summary>
    /// Menu and in-game snapshots are switched by Pause and Unpause through the static snapshot
    /// properties.
    /// </summary>
    [SerializeField] private AudioMixerSnapshot m_menuAudioSnapshot = null;
    [SerializeField] private AudioMixerSnapshot m_inGameAudioSnapshot = null;

    [SerializeField]
    [Header("AR")]
    private UnityEngine.Camera m_iosArCamera = null;

    [SerializeField] private UnityARCameraManager m_iosArCameraManager = null;
    [SerializeField] private GameObject m_androidArCoreDevice = null;
    [SerializeField] private UnityEngine.Camera m_androidArCamera = null;

    [Header("Loadouts")]

    [SerializeField] private TeamLoadout m_defaultLoadout = null;

    /// <summary>
    /// Loaded once during boot, after any first-time default save.
    /// </summary>
    [SerializeField] private TeamLoadout m_playerTeamLoadout = null;

    [SerializeField]
    [Header("Data Libraries")]
    private Divisions m_divisionsData;

    [SerializeField] private CardManager m_cardManager;

    [Header("Race Weekend Test")]
    [SerializeField] private RaceWeekendData m_raceWeekend = null;

    [SerializeField]
    [Header("In-World Cars")]
    private ClientCar m_carPrefab = null;

    [SerializeField] private ClientCar m_safteyCarPrefab = null;

    [Header("Instanced Scriptable Objects")]
    [SerializeField] private Palette m_palette = null;

    /// <summary>
    /// Replaced in Awake by a runtime copy, so changes made while playing touch the copy rather
    /// than the serialized asset.
    /// </summary>
    [SerializeField] private SeriesList m_seriesList = null;

    [SerializeField] private FullTrackList m_fullTrackList = null;

    [SerializeField]
    [Header("Unused Zalnovia Platform")]
    private Sprite m_defaultAvatarSprite;

    [SerializeField] private Sprite[] m_avatarSprites;

    [SerializeField] private int m_fbLoginIncentive;

    /// <summary>
    /// Forced off in Awake outside the editor, so it can only take effect in editor runs.
    /// </summary>
    [SerializeField] private bool m_trailerCaptureMode;

    [Header("Showroom")]
    [SerializeField] private Showroom m_showroom;

    /// <summary>
    /// Static handle set in Awake when a showroom is assigned, and left unset otherwise.
    /// </summary>
    public static GameObject m_showroomRoot;

    [SerializeField]
    [Header("Local Fake Race")]
    private FakeServer m_fakeServer = null;

    /// <summary>
    /// Created in Awake as a RestBackend, initialised early in BootSequence and started only once
    /// the device is online.
    /// </summary>
    private Backend m_backend;

    private GameLoginManager m_loginManager;
    private ZalnoviaScreenManager m_screenManager;
    private PoolManager m_poolManager;
    private NotificationManager m_notificationManager;
    private MatchMakingManager m_matchMakingManager;
    private ContentManager m_contentManager;
    private LeaderboardManager m_leaderboardManager;
    private NewsCampaignManager m_newsCampaignManager;

    /// <summary>
    /// Updated from the user details in server responses alongside the save's profile.
    /// </summary>
    public static SessionState SessionState = new SessionState();

    public PlayerProfile PlayerProfile;
    public PlayerProfile RivalProfile;
    public CarLivery PlayerLivery;
    public CarLivery RivalLivery;

    private bool m_validClientVersion = true;

    /// <summary>
    /// Set to false at boot start before being passed to the backend; while false,
    /// Create_ZalnoviaAnalytics and Create_ZalnoviaSocial also run the attribution and social init
    /// steps.
    /// </summary>
    private bool m_doesRequireCoppaCompliance = false;

    private int m_goldBonus = 0;

    /// <summary>
    /// Profile picture cache keyed by id. A key with a null value marks a fetch in progress, and a
    /// key is removed when a fetch fails with no file copy to fall back on.
    /// </summary>
    private Dictionary<string, Texture2D> m_facebookProfilePics = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Server time anchor: the last server time received, paired with m_serverDateTimeReceived, the
    /// realtimeSinceStartup at receipt, where -1 means none yet.
    /// </summary>
    private DateTime m_latestServerDateTime = DateTime.MinValue;
    private double m_serverDateTimeReceived = -1;
    /// <summary>
    /// Time of the last resume time sync attempt, used to allow at most one attempt every 30
    /// seconds.
    /// </summary>
    private DateTime m_lastTimeServerTriedSync = DateTime.MinValue;

    /// <summary>
    /// Set by ParseResponseForUserAndServerTime after an account mismatch once login has synced;
    /// NetworkRequest restarts the game when it sees it set.
    /// </summary>
    private bool m_requiresRestart = false;

    public static Action<bool> OnLevelLoaded = null;

    public static bool m_verbose = false;

    private readonly DateTime k_bonusEndDate = new DateTime(2016, 12, 23, 0, 0, 0, DateTimeKind.Local);

    /// <summary>
    /// Recomputed by ApplyLatestABTestData from an A/B attribute and a local pref.
    /// </summary>
    private bool m_bonusEnabled = true;
    private Commentary m_commentary;
    private Transform m_carsSpawnParent;

    /// <summary>
    /// Tracks whether the last observed reachability state was offline, so the online and offline
    /// events fire once per transition rather than every frame.
    /// </summary>
    private bool m_isOfflinePopupOpen;
    private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

    private bool m_isARSupported;

    /// <summary>
    /// Cohort names are appended from each response that carries them, and nothing here clears the
    /// list.
    /// </summary>
    private List<string> m_cohorts = new List<string>();

    /// <summary>
    /// Current race; RaceMode reports Invalid while it is null.
    /// </summary>
    public static ClientRace Race;

    /// <summary>
    /// Switches to the menu snapshot immediately, with a zero-length transition, then freezes
    /// scaled time.
    /// </summary>
    public static void Pause()
    {
        if (MenuAudioSnapshot)
        {
            MenuAudioSnapshot.TransitionTo(0.0f);
        }

        Time.timeScale = 0.0f;
    }

    /// <summary>
    /// Scaled time is restored before the in-game snapshot fades in over 0.1 seconds.
    /// </summary>
    public static void Unpause()
    {
        Time.timeScale = 1.0f;

        if (InGameAudioSnapshot)
        {
            InGameAudioSnapshot.TransitionTo(0.1f);
        }
    }

    private void OnDebugPanelInitialized()
    {
        if (DebugPanel.Exists)
        {
        }
    }

    /// <summary>
    /// Runs when Platform_Initialise routes BOOT_PlatformInitialized, after the analytics and
    /// support singletons it subscribes to have been created.
    /// </summary>
    private void OnPlatformInitialized()
    {
        ZalnoviaAnalytics.Get.ABTestDataReceived += ApplyLatestABTestData;
        ZalnoviaSupport.Get.UpdateMetadata += OnUpdateSupportMetadata;
    }

    private void OnGameInitialized()
    {
    }

    private void OnGameStarted()
    {
    }

    /// <summary>
    /// References must be gathered here, before Start begins the boot coroutine that uses them.
    /// </summary>
    private void Awake()
    {
        if (m_showroom != null)
        {
            m_showroomRoot = m_showroom.gameObject;
        }

        m_loginManager = GetComponentInChildren<GameLoginManager>();
        // The screen manager is looked up under the UI root, not under this object.
        m_screenManager = m_zalnoviaUI.GetComponentInChildren<ZalnoviaScreenManager>();
        m_poolManager = GetComponentInChildren<PoolManager>();
        // The true argument includes inactive children; the notification manager's object stays
        // inactive until boot activates it.
        m_notificationManager = GetComponentInChildren<NotificationManager>(true);
        m_matchMakingManager = GetComponentInChildren<MatchMakingManager>();
        m_leaderboardManager = GetComponentInChildren<LeaderboardManager>();
        m_newsCampaignManager = GetComponentInChildren<NewsCampaignManager>();
        m_commentary = GetComponentInChildren<Commentary>();
        m_contentManager = GetComponentInChildren<ContentManager>();

        // An empty root object named Cars acts as the parent for spawned cars, exposed through
        // CarsSpawnParent.
        m_carsSpawnParent = new GameObject("Cars").GetComponent<Transform>();

        // Maps the device power index to quality levels 0 to 2. For example, index 0 or 1 gives
        // level 0, 2 gives level 1, and 3 or higher gives level 2.
        QualitySettings.SetQualityLevel(Mathf.Clamp(ZalnoviaCore.GetDevicePowerIndex() - 1, 0, 2));

        ZalnoviaStore.Create();
        IAPManager.Create();
        StoreManager.Create();
        RewardedAdsManager.Create();
        ShaderLods.Create();
        HapticsManager.Create();
        // The debug panel exists only in debug builds.
        if (Debug.isDebugBuild)
        {
            DebugPanel.Create();
        }
        Diagnostics.Create();

        m_seriesList = Instantiate(m_seriesList);

        // Each subscription is kept so OnDestroy can dispose it.
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnDebugPanelInitialized, BootCodes.BOOT_DebugPanelInitialized));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnPlatformInitialized, BootCodes.BOOT_PlatformInitialized));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnGameInitialized, BootCodes.BOOT_GameInitialized));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnGameStarted, BootCodes.BOOT_GameStarted));

        if (LoginManager != null)
        {
            // Both handlers record the backend user id for crash reporting once a login or
            // association succeeds.
            LoginManager.AssociateSuccess += OnAssociateSuccess;
            LoginManager.ServerLoginSuccess += OnServerLoginSuccess;
        }
        // platform
        ZalnoviaBackend.Get.UpgradeRequired += OnUpgradeRequired;

        if (!Application.isEditor)
        {
            m_trailerCaptureMode = false;
        }

        m_backend = new RestBackend();
    }

    /// <summary>
    /// Marks the object to survive scene loads; Restart destroys it explicitly before reloading the
    /// first scene.
    /// </summary>
    private void Start()
    {
        DontDestroyOnLoad(this);

        SetFramerate();

        m_subscriptions.Add(EventRouter.Global.Subscribe(OnBootSyncFailed, GameEventCode.Network_BootSyncFailed));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnServerRequestFailed, GameEventCode.Network_RequestFailed));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnDisconnectedFromMatch, MultiplayerEventCode.DisconnectedFromMatch));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnMatchmakingFailed, MultiplayerEventCode.MatchmakingFailed));

        // Clearing any running coroutines first ensures that only one BootSequence runs on this
        // component.
        StopAllCoroutines();
        StartCoroutine(BootSequence());
    }

    /// <summary>
    /// Also disposes the store subscription added during boot.
    /// </summary>
    private void OnDestroy()
    {
        foreach (var sub in m_subscriptions)
            sub.Dispose();
        m_subscriptions.Clear();
    }

    private void OnBootSyncFailed()
    {
        // Shows a fixed status code with the text Sync Error; like every popup from
        // ShowErrorPopup, confirming it restarts the game.
        ShowErrorPopup(m_serverErrorBootPopup, 406, "Sync Error");
    }

    /// <summary>
    /// param is the two-element object array that NetworkRequest's failure path routes, holding the
    /// status code first and the message second; any other shape fails the casts.
    /// </summary>
    private void OnServerRequestFailed(Enum enumValue, object param)
    {
        int statusCode = (int)((object[])param)[0];
        string message = (string)((object[])param)[1];

        Debug.LogErrorFormat("Error {0}: {1}", statusCode, message);

        // The boot variant is used until boot completes, and the banned popup overrides both.
        var popupSettings = IsLoaded ? m_serverErrorPopup : m_serverErrorBootPopup;
        if (statusCode == ZalnoviaBackend_RESTAPI.ERROR_CODE_BANNED)
        {
            popupSettings = m_userBannedPopup;
        }

        ShowErrorPopup(popupSettings, statusCode, message);
    }

    private void ShowErrorPopup(UIPopupSettings popupSettings, int statusCode, string message)
    {
        // The status code and message fill the popup's format slots, and the confirm action is
        // always Restart.
        var formattedPopup = popupSettings.FormatContent(new string[] { statusCode.ToString(), message });
        UIYesNoPopup.Show(formattedPopup, Restart, null);
    }

    private void OnDisconnectedFromMatch(Enum enumValue, object param)
    {
        // Both match handlers return to the home screen first, then show an informational popup
        // with no actions.
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.HomeScreen);
        UIYesNoPopup.Show(m_matchDisconnectionPopup, null, null);
    }

    private void OnMatchmakingFailed(Enum enumValue, object param)
    {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.HomeScreen);
        UIYesNoPopup.Show(m_matchmakingFailedPopup, null, null);
    }

    /// <summary>
    /// Each stage waits on a readiness condition before moving on, so the order matters. Platform
    /// singletons and the save come before the backend and content, connectivity comes before the
    /// backend session, login sync comes before the save is read, and the store comes before
    /// loadouts.
    /// </summary>
    private IEnumerator BootSequence()
    {
        Debug.Log("[Boot] Start Boot Sequence...");

        AnalyticsCollector.Get.StartBootTracking();

        // Background loading runs at high priority while booting and is set back to Normal near
        // the end.
        Application.backgroundLoadingPriority = ThreadPriority.High;

        m_doesRequireCoppaCompliance = false;

        ZalnoviaSocial.Create();
        // Creates core, prefs, store, backend, analytics and the save, which the following steps
        // rely on.
        Platform_Initialise();

        if (m_backend != null)
        {
            m_backend.Initialise(m_doesRequireCoppaCompliance);
        }

        m_contentManager.Initialise();
        m_contentManager.SetupContent();

        // Routes ZalnoviaText lookups through this class's Localise and LocaliseKeyExists.
        ZalnoviaText.SetLocalisationSystem(Localise, LocaliseKeyExists);
        LocalisationUtils.SetRegion("GB");

        // Triggers OnGameInitialized through the subscription made in Awake.
        EventRouter.Global.RoutePersistentEvent(BootCodes.BOOT_GameInitialized);

        ZalnoviaAnalytics.StartSession();

        // Notifications are not displayed on TV devices.
        if (ZalnoviaCore.IsDeviceTV() == false)
        {
            ZalnoviaAnalytics.DisplayNotifications(ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
        }

        m_bootProgress.Reset();

        m_zalnoviaUI.SetActive(true);

        Debug.Log("[Boot] Wait for splash screen...");
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, m_splashScreen.Value);
        // Continues once no screen transition is pending.
        yield return new WaitUntil(() => !GestureController.WaitingForScreens);

        Debug.Log(string.Format("[Boot] Wait for splash screen delay ({0}s)...", m_splashScreenDuration));
        yield return new WaitForSeconds(m_splashScreenDuration);

        Debug.Log("[Boot] Wait for boot screen...");
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, m_loadingScreen.Value);
        yield return new WaitUntil(() => !GestureController.WaitingForScreens);

        // Removed only after the boot screen is showing, so there is no blank frame between them.
        Destroy(m_sceneSplashScreen);

        FTUE.Init();

        // Check that we are online, if not we have to wait
        yield return CheckInternetConnectivity();

        // For RestBackend this starts the login manager's login.
        m_backend.StartSession();

        Debug.Log("[Boot] Wait for Backend to be connected and logged in...");
        ZalnoviaBackend backend = ZalnoviaBackend.Get;
        // Requeueing is restricted while booting and released on the frame after boot completes.
        backend.RestrictMaxRequestRequeue = true;
        yield return new WaitUntil(() => backend.IsConnected && backend.IsLoggedIn);

        m_bootProgress.NextStep();

        Debug.Log("[Boot] Wait for Login Manager and Content to be ready...");
        yield return new WaitUntil(() => m_loginManager.HasSynced && m_loginManager.IsReady);

        // The social login runs on first boot, and afterwards only while m_googlePlayLoginEnabled
        // stays set; the attempt flag is saved immediately.
        if (!ZalnoviaSaveManager<Save>.Current.m_googlePlayLoginAttempted
            || ZalnoviaSaveManager<Save>.Current.m_googlePlayLoginEnabled)
        {
            m_loginManager.SetupLoginSuccessListener();
            ZalnoviaSocial.Get.LogIn(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices, false);

            ZalnoviaSaveManager<Save>.Current.m_googlePlayLoginAttempted = true;
            SaveManager.Save();
        }

        m_bootProgress.NextStep();

        Debug.Log("[Boot] Wait for Store to be ready...");
        StoreManager.Get.InitialiseStore();
        yield return new WaitUntil(() => StoreManager.Get.IsReady);
        // Store content expiry is rechecked on every screen change from here on.
        m_subscriptions.Add(EventRouter.Global.Subscribe(StoreManager.Get.CheckIfStoreContentExpired, ZalnoviaUIEventCode.GoToScreen));

        Debug.Log("[Boot] Store is ready...");
        m_bootProgress.NextStep();

        Save currentSave = ZalnoviaSaveManager<Save>.Current;
        // Runs once per save: stores the default loadout and stamps the install date with the
        // current ServerTime.
        if (currentSave.m_firstTimeSetup)
        {
            m_defaultLoadout.Save();
            currentSave.m_installDate = ServerTime;
            currentSave.m_firstTimeSetup = false;
            currentSave.m_showLocalNotifications = true;
        }

        Debug.Log("[Boot] Team Loadout loading...");

        // Runs after the first-time block, so a default loadout saved there is in place before
        // this load.
        m_playerTeamLoadout.Load();

        // Activated only now that the save and store are ready.
        m_notificationManager.gameObject.SetActive(true);

        m_bootProgress.NextStep();

        AnalyticsCollector.Get.UserUpdateEvent();

        yield return CheckARCompatibility();

        // Chooses and opens the first screen; see FinishBoot.
        FinishBoot();

        m_bootProgress.NextStep();

        // Uses real time, so it still elapses if scaled time is paused.
        yield return new WaitForSecondsRealtime(0.1f);

        Debug.Log("[Boot] Waiting for screen to be ready");
        yield return new WaitUntil(() => !GestureController.WaitingForScreens);

        Debug.Log("[Boot] Setting thread priority to normal...");
        Application.backgroundLoadingPriority = ThreadPriority.Normal;

        // From here on, error and offline handlers pick their post-boot popups.
        IsLoaded = true;

        // Triggers OnGameStarted.
        EventRouter.Global.RoutePersistentEvent(BootCodes.BOOT_GameStarted);

        AnalyticsCollector.Get.FinishBootTracking();

        Debug.Log("[Boot] Complete...");

        // Waits one frame before lifting the requeue restriction.
        yield return null;

        backend.RestrictMaxRequestRequeue = false;
    }

    /// <summary>
    /// Polls once per frame until Update reports the device reachable. After more than 3 seconds
    /// offline it shows the boot offline popup once, about 181 frames at 60 fps, and hides it when
    /// the connection returns.
    /// </summary>
    private IEnumerator CheckInternetConnectivity()
    {
        Debug.Log("[Boot] Wait for Online...");

        float waitTime = 0;
        bool advisedUser = false;

        while (!IsOnline)
        {
            waitTime += Time.deltaTime;
            if (!advisedUser && waitTime > 3.0f)
            {
                advisedUser = true;
                UIYesNoPopup.Show(m_offlineBootPopup, null, null);
            }
            yield return null;
        }

        if (advisedUser)
        {
            UIYesNoPopup.Hide();
        }
    }

    /// <summary>
    /// Does nothing while the FTUE is in its practice race. Otherwise, when a weekly event reward
    /// is unclaimed and divisions exist, it claims the first prize behind a loading popup and opens
    /// the league-ended screen on success or the post-load screen on failure; if no reward is
    /// pending, it goes straight to the post-load screen.
    /// </summary>
    public void FinishBoot()
    {
        bool toGame = !FTUE.IsFTUEInPracticeRace;
        Debug.Log(string.Format("Continue to game ({0}): FTUE.IsFTUEInPracticeRace: {1}", toGame, FTUE.IsFTUEInPracticeRace));

        if (toGame && m_postLoadScreen.Value != ScreenNames.None)
        {
            if (LeaderboardManager.NumUnclaimedWeeklyEventRewards > 0 && LeaderboardManager.NumberOfDivisions > 0)
            {
                ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);
                LeaderboardManager.ClaimFirstEventPrize((success) =>
                {
                    ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
                    if (success)
                    {
                        ZalnoviaScreenManager.GoToScreen(ScreenNames.LeagueEndedScreen);
                    }
                    else
                    {
                        ZalnoviaScreenManager.GoToScreen(m_postLoadScreen.Value);
                    }
                });
            }
            else
            {
                ZalnoviaScreenManager.GoToScreen(m_postLoadScreen.Value);
            }
        }
    }

    private void Update()
    {
        CheckOnlineStatus();
    }

    /// <summary>
    /// Edge-triggered. On a drop it routes NetworkOffline and shows the boot or post-boot offline
    /// popup; on recovery it routes NetworkOnline, closes the popup, and if a matchmaking session
    /// exists but is not Connected, ends the match and returns home. The flag flips even when no
    /// offline popup is assigned, so the events still fire once per change.
    /// </summary>
    private void CheckOnlineStatus()
    {
        IsOnline = Application.internetReachability != NetworkReachability.NotReachable;

        if (IsOnline)
        {
            if (m_isOfflinePopupOpen)
            {
                EventRouter.Global.RouteEvent(MultiplayerEventCode.NetworkOnline);

                m_isOfflinePopupOpen = false;
                if (m_offlinePopup != null)
                    ZalnoviaScreenManager.ClosePopup(PopupNames.YesNoPopup);

                SessionInfo sessionInfo = MatchMaking.GetSessionInfo();
                if (sessionInfo != null && sessionInfo.GetState() != SessionInfo.SessionConnectionState.Connected)
                {
                    MatchMaking.EndMatch();

                    ZalnoviaScreenManager.GoToScreen(ScreenNames.HomeScreen);
                }
            }
        }
        else
        {
            if (!m_isOfflinePopupOpen)
            {
                EventRouter.Global.RouteEvent(MultiplayerEventCode.NetworkOffline);

                m_isOfflinePopupOpen = true;
                if (m_offlinePopup != null)
                {
                    UIYesNoPopup.Show((!IsLoaded) ? m_offlineBootPopup : m_offlinePopup,
                        null,
                        null);
                }
            }
        }
    }

    /// <summary>
    /// Only the 5 fps mode also sets vSyncCount to 0, so vertical sync does not override the low
    /// target; the other modes leave vSync as it was.
    /// </summary>
    public void SetFramerate()
    {
        if (m_targetFrameRate == TargetFrameRate.ThirtyFramesPerSecond)
        {
            Application.targetFrameRate = 30;
        }
        else if (m_targetFrameRate == TargetFrameRate.SixtyFramesPerSecond)
        {
            Application.targetFrameRate = 60;
        }
        else if (m_targetFrameRate == TargetFrameRate.FiveFramesPerSecond)
        {
            Application.targetFrameRate = 5;
            QualitySettings.vSyncCount = 0;
        }
    }

    private void OnUpgradeRequired()
    {
        // Confirming the upgrade popup opens the store page.
        UIYesNoPopup.Show(m_upgradeRequiredPopup, GoToPlatformPage, null);
    }

    public void GoToPlatformPage()
    {
        // The store page address is built from the application identifier.
        Application.OpenURL("market://details?id=" + Application.identifier);
    }

    private void OnUpdateSupportMetadata(Dictionary<string, object> metadata, List<string> tags)
    {
    }

    private void OnAssociateSuccess(ZalnoviaSocial.ESocialProvider provider, IDictionary<string, object> response)
    {
        ZalnoviaAnalytics.Get.SetCrashlyticUserDetails(ZalnoviaBackend.Get.UserId, String.Empty, String.Empty);
    }

    private void OnServerLoginSuccess(IDictionary<string, object> response)
    {
        ZalnoviaAnalytics.Get.SetCrashlyticUserDetails(ZalnoviaBackend.Get.UserId, String.Empty, String.Empty);
    }

    /// <summary>
    /// First re-anchors server time. When user details arrive and the local id is non-empty and
    /// differs from the server's, it wipes the local save and prefs, clears stats, and after login
    /// sync restarts the FTUE and flags a restart, then returns, skipping the profile, cohort,
    /// card, store and crate updates. An empty local id, as on a fresh save, accepts the server
    /// profile. Card, store and crate data are otherwise applied whether or not user details are
    /// present.
    /// </summary>
    private void ParseResponseForUserAndServerTime(IDictionary<string, object> response)
    {
        ResponseHelper responseHelper = new ResponseHelper(response);

        // Server time parsing
        if (response.ContainsKey("serverTime"))
        {
            // Real time since startup is recorded with the server time so CalculateServerTime can
            // advance it.
            m_serverDateTimeReceived = UnityEngine.Time.realtimeSinceStartup;
            m_latestServerDateTime = TimeUtils.ParseJavaScriptISODateTimeString(response["serverTime"] as string);
        }

        bool containsUserDetails = responseHelper.ContainsKey("user");

        if (containsUserDetails)
        {
            IDictionary<string, object> userDetails = responseHelper.GetDictionary("user");
            ResponseHelper newUserResponseHelper = new ResponseHelper(userDetails);

            // Cleared on every response with user details, so only the latest mismatch decides
            // whether to restart.
            m_requiresRestart = false;

            string zalnoviaID = ZalnoviaSaveManager<Save>.Current.GetZalnoviaId();

            string serverId = ZalnoviaSaveManager<Save>.Current.GetZalnoviaIDFromServerResponse(userDetails);

            if (!String.IsNullOrEmpty(zalnoviaID) && zalnoviaID != serverId)
            {
                // The default loadout is saved straight after the reset, so the new account starts
                // from defaults.
                ZalnoviaSaveManager<Save>.ResetLocal(k_saveName);

                m_defaultLoadout.Save();

                ZalnoviaPlayerPrefs.DeleteAll(true);
                ZalnoviaPlayerPrefs.LocalPrefs.Save(true);
                PlayerPrefs.DeleteAll();

                AnalyticsCollector.ClearStats();

                if (LoginManager.HasSynced)
                {
                    FTUE.Restart();
                    FTUE.Hide();
                    m_requiresRestart = true;
                }

                return;
            }

            ZalnoviaSaveManager<Save>.Current.UpdateProfileFromServer(newUserResponseHelper);
            SessionState.UpdateProfileFromServer(newUserResponseHelper);

            bool containsCohorts = newUserResponseHelper.ContainsKey("cohorts");

            if (containsCohorts)
            {
                IDictionary<string, object> cohorts = newUserResponseHelper.GetDictionary("cohorts");
                foreach (KeyValuePair<string, object> cohortEntry in cohorts)
                {
                    ResponseHelper cohort = new ResponseHelper(cohortEntry.Value as Dictionary<string, object>);
                    if (cohort.ContainsKey("cohortName"))
                    {
                        // Entries without cohortName are skipped; a missing value would default to
                        // an empty string.
                        m_cohorts.Add(cohort.GetString("cohortName", string.Empty));
                    }
                }
            }
        }

        if (response.ContainsKey("cardRecords"))
        {
            CardManager.UpdateCardRecordsFromServer(response["cardRecords"]);
        }

        if (response.ContainsKey("storeEntry"))
        {
            StoreManager.Get.UpdateStoreItemFromServer(response["storeEntry"]);
        }

        if (response.ContainsKey("freeCrateClaimTime"))
        {
            CrateManager.Get.UpdateFreeCrateTimeFromServer(response["freeCrateClaimTime"] as string);
        }
    }

    /// <summary>
    /// Destroys the game, store and ads objects at once rather than at frame end, then loads build
    /// index 0 in Single mode, which unloads the current scene.
    /// </summary>
    public static void Restart()
    {
        DestroyImmediate(Get.gameObject);
        DestroyImmediate(StoreManager.Get.gameObject);
        DestroyImmediate(RewardedAdsManager.Get.gameObject);

        UnityEngine.SceneManagement.SceneManager.LoadScene(0, UnityEngine.SceneManagement.LoadSceneMode.Single);
    }

    /// <summary>
    /// Returns false without sending when not logged in. endPoint must be non-empty, since its
    /// first character is read; a leading slash is stripped, so "/api/user" becomes "api/user".
    /// Unless isQuietRequest is set, start, success and failure events are routed, and the failure
    /// event opens the error popup through OnServerRequestFailed.
    /// </summary>
    public static bool NetworkRequest(string endPoint, IDictionary<string, object> payload, Action<IDictionary<string, object>> successAction = null, Action<int, string> failureAction = null, bool isQuietRequest = false, int maxRetries = 10)
    {
        ZalnoviaBackend backend = ZalnoviaBackend.Get;

        if (backend.IsLoggedIn)
        {
            if (!isQuietRequest)
            {
                EventRouter.Global.RouteEvent(GameEventCode.Network_RequestStarted, endPoint);
            }

            if (endPoint[0] == '/')
            {
                endPoint = endPoint.Substring(1);
            }

            // Sends with the content hash; on success the response is parsed before the caller's
            // callback, so server time and profile are current when it runs.
            ZalnoviaBackend.Get.Execute(endPoint, ContentManager.GlobalHash, payload,
                response =>
                    {
                        ZalnoviaSingleton<Game>.Get.ParseResponseForUserAndServerTime(response);

                        successAction?.Invoke(response);

                        if (!isQuietRequest)
                        {
                            EventRouter.Global.RouteEvent(GameEventCode.Network_RequestSucceeded);
                        }
                    },
                (statusCode, message) =>
                    {

                        failureAction?.Invoke(statusCode, message);

                        if (!isQuietRequest)
                        {
                            // Packs the status code and message in the order OnServerRequestFailed
                            // unpacks them.
                            EventRouter.Global.RouteEvent(GameEventCode.Network_RequestFailed, new object[] { statusCode, message });
                        }
                    },
                    maxRetries
            );

            // Read right after Execute is issued; when set, the game restarts and false is
            // returned.
            if (ZalnoviaSingleton<Game>.Get.m_requiresRestart)
            {
                Restart();
                return false;
            }

            return true;
        }
        else
        {
            Debug.LogError("Game:NetworkRequest - User is not currently logged in!");

            return false;
        }
    }

    /// <summary>
    /// Advances the last server time by the real seconds elapsed since it arrived. For example, a
    /// server time of 12:00:00 received at real time 100 s, read at 145.5 s, gives 12:00:45.5.
    /// Before any server time arrives, the device UTC clock is used.
    /// </summary>
    private DateTime CalculateServerTime()
    {
        if (m_serverDateTimeReceived > -1.0)
        {
            return m_latestServerDateTime + TimeSpan.FromSeconds(UnityEngine.Time.realtimeSinceStartup - m_serverDateTimeReceived);
        }

        return System.DateTime.UtcNow;
    }

    private void OnRequestCloudPrefsInstance()
    {
    }

    private void OnFacebookLoginCancelled()
    {
    }

    /// <summary>
    /// Creates the cache folder under DataPath on first use; the result is DataPath +
    /// "FacebookPics/" + fbid + ".png".
    /// </summary>
    private string GetFacebookPicPath(string fbid)
    {
        string filePath = DataPath + "FacebookPics/";

        if (!System.IO.Directory.Exists(filePath))
        {
            System.IO.Directory.CreateDirectory(filePath);
        }

        return filePath + fbid + ".png";
    }

    /// <summary>
    /// A null or empty id returns without ever calling back. A second request for the same id waits
    /// on the first. Otherwise a file copy is loaded; if it was written at most one day ago it is
    /// returned without a fetch. A copy written 30 hours ago (1.25 days) is refetched, and the
    /// caller is called back only once, with the new texture, or the stale one if the fetch fails.
    /// </summary>
    public void GetFacebookProfilePic(string fbid, Action<Texture2D> facebookProfilePicAction)
    {
        if (!String.IsNullOrEmpty(fbid))
        {
            if (m_facebookProfilePics.ContainsKey(fbid))
            {
                StartCoroutine(WaitForFacebookProfilePic(fbid, facebookProfilePicAction));
            }
            else
            {
                // The null placeholder marks the fetch as pending for concurrent callers.
                m_facebookProfilePics.Add(fbid, null);

                bool checkForUpdate = true;
                string fileName = GetFacebookPicPath(fbid);
                Texture2D cachedTex = null;

                if (System.IO.File.Exists(fileName))
                {
                    // LoadImage resizes the 2x2 texture to the decoded image size.
                    cachedTex = new Texture2D(2, 2);
                    ImageConversion.LoadImage(cachedTex, System.IO.File.ReadAllBytes(fileName));
                    m_facebookProfilePics[fbid] = cachedTex;

                    DateTime lastWrite = System.IO.File.GetLastWriteTimeUtc(fileName);

                    checkForUpdate = ((System.DateTime.UtcNow - lastWrite).TotalDays > 1.0);
                    if (!checkForUpdate)
                    {
                        facebookProfilePicAction?.Invoke(cachedTex);
                    }
                }

                if (checkForUpdate)
                {
                    ZalnoviaSocial.Get.FetchFacebookProfilePic(fbid, (tex) =>
                        {
                            if (tex != null)
                            {
                                m_facebookProfilePics[fbid] = tex;

                                // Rewriting the file refreshes its last-write time, which restarts
                                // the one-day freshness window.
                                System.IO.File.WriteAllBytes(fileName, ImageConversion.EncodeToPNG(tex));
                            }
                            else
                            {
                                tex = cachedTex;

                                if (tex == null)
                                {
                                    // Removing the key lets a later call try again and makes
                                    // waiting callers receive null.
                                    m_facebookProfilePics.Remove(fbid);
                                }
                            }

                            facebookProfilePicAction?.Invoke(tex);
                        });
                }
            }
        }
    }

    /// <summary>
    /// A caller that arrives while the fetch is still pending waits until it finishes and then gets
    /// the callback.
    /// </summary>
    private IEnumerator WaitForFacebookProfilePic(string fbid, Action<Texture2D> facebookProfilePicAction)
    {
        // Ends once the entry holds a texture or has been removed.
        while (m_facebookProfilePics.ContainsKey(fbid) && m_facebookProfilePics[fbid] == null)
        {
            yield return null;
        }

        if (m_facebookProfilePics.ContainsKey(fbid))
        {
            if (m_facebookProfilePics[fbid] != null)
            {
                facebookProfilePicAction?.Invoke(m_facebookProfilePics[fbid]);
            }
            else
            {
                yield return null;
            }
        }
        else
        {
            // A removed entry means the fetch failed with no file copy, so the caller gets null.
            facebookProfilePicAction?.Invoke(null);
        }
    }

    /// <summary>
    /// Runs when A/B test data arrives. The PlayerCohort attribute, default 0, sets the screen A/B
    /// group, but a local UIABTestGroup pref overrides it. The bonus is enabled only when the
    /// StoreEnabled attribute, default true, holds and the local StoreEnabled pref is 1, default 1.
    /// </summary>
    public void ApplyLatestABTestData()
    {
        ZalnoviaCore.Log("Game: applying latest AB test data");

        int playerCohort = ZalnoviaAnalytics.GetABTestAttributeInt("PlayerCohort", 0, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);

        ZalnoviaScreenManager.ABTestingGroup = (ScreenResource.ABGroup)playerCohort;

        if (PlayerPrefs.HasKey("UIABTestGroup"))
        {
            ZalnoviaScreenManager.ABTestingGroup = (ScreenResource.ABGroup)PlayerPrefs.GetInt("UIABTestGroup", 1);
        }

        m_bonusEnabled = ZalnoviaAnalytics.GetABTestAttributeBool("StoreEnabled", true);
        m_bonusEnabled = m_bonusEnabled && (ZalnoviaPlayerPrefs.GetInt("StoreEnabled", 1) == 1);
    }

    public void AddXPromoEvent(string eventName)
    {
    }

    public void RemoveXPromoEvent(string eventName)
    {
    }

    public bool HasXPromoEvent(string eventName)
    {
        return false;
    }

    /// <summary>
    /// The enum member name is the lookup key, and the localised text is used as the format string;
    /// for example, text "Lap {0}" with args 3 gives "Lap 3".
    /// </summary>
    public static string Localise(LocalisationKeys key, params object[] args)
    {
        return string.Format(ZalnoviaCore.Localise(key.ToString()), args);
    }

    public static string Localise(LocalisationKeys key)
    {
        return ZalnoviaCore.Localise(key.ToString());
    }

    public static string Localise(string key)
    {
        return ZalnoviaCore.Localise(key);
    }

    public static bool LocaliseKeyExists(string key)
    {
        return ZalnoviaCore.LocaliseKeyExists(key);
    }

    /// <summary>
    /// Each static accessor resolves the singleton on every call, so it reflects the live instance
    /// after Restart.
    /// </summary>
    public static GameState State => ZalnoviaSingleton<Game>.Get.m_gameState;
    public static AudioMixer MasterAudioMixer => ZalnoviaSingleton<Game>.Get.m_masterAudioMixer;
    public static AudioMixerSnapshot MenuAudioSnapshot => ZalnoviaSingleton<Game>.Get.m_menuAudioSnapshot;
    public static AudioMixerSnapshot InGameAudioSnapshot => ZalnoviaSingleton<Game>.Get.m_inGameAudioSnapshot;

    public static Sprite DefaultAvatarSprite => ZalnoviaSingleton<Game>.Get.m_defaultAvatarSprite;
    public static Sprite[] AvatarSprites => ZalnoviaSingleton<Game>.Get.m_avatarSprites;
    public static int FbLoginIncentive => ZalnoviaSingleton<Game>.Get.m_fbLoginIncentive;
    public static bool ValidClientVersion => ZalnoviaSingleton<Game>.Get.m_validClientVersion;

    public static PoolManager PoolManager => ZalnoviaSingleton<Game>.Get.m_poolManager;
    public static GameLoginManager LoginManager => ZalnoviaSingleton<Game>.Get.m_loginManager;

    public static bool TrailerCaptureMode => ZalnoviaSingleton<Game>.Get.m_trailerCaptureMode;

    public static ClientCar CarPrefab => ZalnoviaSingleton<Game>.Get.m_carPrefab;
    public static ClientCar SafetyCarPrefab => ZalnoviaSingleton<Game>.Get.m_safteyCarPrefab;
    public static Transform CarsSpawnParent => ZalnoviaSingleton<Game>.Get.m_carsSpawnParent;
    public static Showroom Showroom => ZalnoviaSingleton<Game>.Get.m_showroom;

    /// <summary>
    /// Set true at the end of BootSequence; nothing here sets it back to false, so it stays true
    /// through a Restart's new boot.
    /// </summary>
    public static bool IsLoaded { get; protected set; }

    public Palette LocalPalette => m_palette;

    /// <summary>
    /// Ends with a slash so file names can be appended directly.
    /// </summary>
    public static string DataPath => Application.persistentDataPath + "/";

    public static bool ShouldShowInterstitials
    {
        get
        {
            return false;
        }
    }

    public static DateTime ServerTime => ZalnoviaSingleton<Game>.Get.CalculateServerTime();

    /// <summary>
    /// Whole seconds since the Unix epoch, truncated to int.
    /// </summary>
    public static int ServerTimeUnix => (int)(ServerTime - (new DateTime(1970, 1, 1))).TotalSeconds;

    public static ZalnoviaScreenManager ScreenManager => ZalnoviaSingleton<Game>.Get.m_screenManager;
    /// <summary>
    /// Refreshed every frame by CheckOnlineStatus.
    /// </summary>
    public static bool IsOnline { get; protected set; }
    /// <summary>
    /// Reports a good connection when no matchmaking manager exists.
    /// </summary>
    public static bool IsGoodConnection => MatchMaking != null ? MatchMaking.IsGoodConnection : true;
    public static bool IsARSupported => ZalnoviaSingleton<Game>.Get.m_isARSupported;

    public static Commentary Commentary => ZalnoviaSingleton<Game>.Get.m_commentary;

    public static SeriesList SeriesList => ZalnoviaSingleton<Game>.Get.m_seriesList;
    public static FullTrackList FullTrackList => ZalnoviaSingleton<Game>.Get.m_fullTrackList;
    public static Palette Palette => ZalnoviaSingleton<Game>.Get.m_palette;
    public static FTUEManager FTUE => ZalnoviaSingleton<Game>.Get.m_ftue;
    public static CardManager CardManager => ZalnoviaSingleton<Game>.Get.m_cardManager;
    public static NewsCampaignManager NewsCampaignManager => ZalnoviaSingleton<Game>.Get.m_newsCampaignManager;
    public static LeaderboardManager LeaderboardManager => ZalnoviaSingleton<Game>.Get.m_leaderboardManager;
    public static RaceWeekendData RaceWeekend => ZalnoviaSingleton<Game>.Get.m_raceWeekend;
    public static MatchMakingManager MatchMaking => ZalnoviaSingleton<Game>.Get.m_matchMakingManager;
    public static FakeServer FakeServer => ZalnoviaSingleton<Game>.Get.m_fakeServer;
    public static TeamLoadout PlayeLoadout => ZalnoviaSingleton<Game>.Get.m_playerTeamLoadout;
    public static ContentManager ContentManager => ZalnoviaSingleton<Game>.Get.m_contentManager;
    public static ZalnoviaAudioManager AudioManager => ZalnoviaSingleton<Game>.Get.m_audioManager;
    public static NotificationManager NotificationManager => ZalnoviaSingleton<Game>.Get.m_notificationManager;

    public static GameObject ARCoreDevice => ZalnoviaSingleton<Game>.Get.m_androidArCoreDevice;
    /// <summary>
    /// Requires the iOS camera manager to be assigned, since its game object is read.
    /// </summary>
    public static GameObject ARKitDevice => ZalnoviaSingleton<Game>.Get.m_iosArCameraManager.gameObject;
    public static UnityEngine.Camera ARCamera => ZalnoviaSingleton<Game>.Get.m_androidArCamera;

    public static List<string> Cohorts => ZalnoviaSingleton<Game>.Get.m_cohorts;

    public static string RivalName
    {
        get
        {
            PlayerProfile profile = ZalnoviaSingleton<Game>.Get.RivalProfile;
            if (profile == null)
            {
                // Shown as the name whenever no rival profile is set.
                return "No Opponent";
            }

            return profile.Current.UserName;
        }
    }

    public static RaceMode RaceMode
    {
        get
        {
            if (Race == null)
            {
                return RaceMode.Invalid;
            }

            return Race.RaceMode;
        }
    }

    #region Create Singletons

    private void Create_ZalnoviaCore()
    {
        ZalnoviaCore.Create();
    }

    private void Create_ZalnoviaPlayerPrefs()
    {
        ZalnoviaPlayerPrefs.Create();
    }

    private void Create_ZalnoviaNotifications()
    {
        ZalnoviaNotifications.Create();
    }

    /// <summary>
    /// The backend singleton is created together with the store.
    /// </summary>
    private void Create_ZalnoviaStore()
    {
        ZalnoviaStore.Create();
        ZalnoviaBackend.Create();
    }

    /// <summary>
    /// On TV devices ads are not created, and lazy creation is switched off.
    /// </summary>
    private void Create_ZalnoviaAds()
    {
        if (ZalnoviaCore.IsDeviceTV() == false)
        {
            ZalnoviaAds.Create();
        }
        else
        {
            ZalnoviaAds.LazyCreate = false;
        }
    }

    private void Create_ZalnoviaAnalytics()
    {
        ZalnoviaAnalytics.Create();

        if (!m_doesRequireCoppaCompliance)
        {
            ZalnoviaAnalytics.Get.InitAttribution();
        }
    }

    private void Create_ZalnoviaSupport()
    {
        ZalnoviaSupport.Create();
    }

    private void Create_ZalnoviaSocial()
    {
        ZalnoviaSocial.Create();

        if (!m_doesRequireCoppaCompliance)
        {
            ZalnoviaSocial.Get.Init();
        }
    }

    private void Create_ZalnoviaAppium()
    {
    }

    /// <summary>
    /// Creates the save manager only if none exists, then loads the local save; if loading fails, a
    /// fresh save is written under the same name.
    /// </summary>
    private void Create_SaveSystem()
    {
        if (!ZalnoviaSaveManager<Save>.HasInstance)
        {
            ZalnoviaSaveManager<Save>.Create<SaveManager>();
        }

        if (!ZalnoviaSaveManager<Save>.LoadLocal(k_saveName))
        {
            ZalnoviaSaveManager<Save>.ResetLocal(k_saveName);
        }
    }

    private void Create_ZalnoviaPromo()
    {
    }

    #endregion

    #region Platform Manager

    private enum LoginMethod
    {
        None,
        DeviceID,
        Facebook,
        GameCenter,
        Google,
        Credentials
    }

    /// <summary>
    /// Initialise stores the compliance flag and then calls the create hook; StartSession calls the
    /// start hook. The base hooks do nothing, so a subclass that overrides neither, such as
    /// GameSparksBackend, has no effect.
    /// </summary>
    [Serializable]
    private abstract class Backend
    {
        protected bool m_doesRequireCoppaCompliance;

        protected virtual void Create_ZalnoviaBackend() { }
        protected virtual void Start_ZalnoviaBackend() { }

        public void Initialise(bool doesRequireCoppaCompliance)
        {
            m_doesRequireCoppaCompliance = doesRequireCoppaCompliance;
            Create_ZalnoviaBackend();
        }

        public void StartSession()
        {
            Start_ZalnoviaBackend();
        }
    }

    [Serializable]
    private sealed class GameSparksBackend : Backend
    {
    }

    [Serializable]
    private sealed class RestBackend : Backend
    {
        /// <summary>
        /// Holds the GameLoginManager found in the scene, so StartLogin reaches that component.
        /// </summary>
        private LoginManager m_loginManager;

        protected override void Create_ZalnoviaBackend()
        {
            // Looked up when Initialise runs; if none is found, StartSession does nothing.
            m_loginManager = FindObjectOfType<GameLoginManager>();
        }

        protected override void Start_ZalnoviaBackend()
        {
            if (m_loginManager != null)
            {
                m_loginManager.StartLogin();
            }
        }
    }

    #endregion

    /// <summary>
    /// A null argument array only logs a count of 0. -reset wipes the save and both pref stores;
    /// -skiptutorial and -unlockAll only log. -language consumes the next argument, so "-language
    /// fr" switches to "fr" and the loop resumes after it; -language must not be the last argument.
    /// </summary>
    private void ProcessCommandLineArgs()
    {
        string[] commandLineArgs = ZalnoviaCore.GetCommandLineArgs();
        ZalnoviaCore.Log("[Game_Platform] - " + (commandLineArgs?.Length ?? 0) + " args passed in.");

        if (commandLineArgs == null)
        {
            return;
        }

        for (int i = 0; i < commandLineArgs.Length; ++i)
        {
            string arg = commandLineArgs[i];

            ZalnoviaCore.Log("[Game_Platform] - arg = " + arg);

            if (arg == "-reset")
            {
                ZalnoviaSaveManager<Save>.ResetLocal(k_saveName);

                ZalnoviaPlayerPrefs.DeleteAll(true);
                PlayerPrefs.DeleteAll();
            }
            else if (arg == "-skiptutorial")
            {
                Save save = ZalnoviaSaveManager<Save>.Current;
                if (save != null)
                {
                    ZalnoviaCore.Log("[Game_Platform] - Tutorial skipped.");
                }
            }
            else if (arg == "-language")
            {
                string language = commandLineArgs[++i];
                Language.SwitchLanguage(language);
                ZalnoviaCore.Log("[Game_Platform] - Language set to '" + language + "'.");
            }
            else if (arg == "-unlockAll")
            {
                ZalnoviaCore.Log("[Game_Platform] - Unlocked all items.");
            }
        }
    }

    /// <summary>
    /// Creates the platform singletons in a fixed order, loads the save, applies command-line
    /// arguments, then routes BOOT_PlatformInitialized, which makes OnPlatformInitialized subscribe
    /// to analytics and support.
    /// </summary>
    public void Platform_Initialise()
    {
        Create_ZalnoviaCore();
        Create_ZalnoviaPlayerPrefs();
        Create_ZalnoviaNotifications();
        Create_ZalnoviaStore();
        Create_ZalnoviaAds();
        Create_ZalnoviaAnalytics();
        Create_ZalnoviaSupport();
        // Must be read before Create_SaveSystem, which creates the instance this checks.
        bool isFirstBoot = !ZalnoviaSaveManager<Save>.HasInstance;
        Create_SaveSystem();
        // The command line acts once, on the save just loaded.
        if (isFirstBoot)
        {
            ProcessCommandLineArgs();
        }

        EventRouter.Global.RoutePersistentEvent(BootCodes.BOOT_PlatformInitialized);
    }

    public enum InboxMessageType
    {
        CrossPromo,
        Helpshift
    }

    /// <summary>
    /// On resume after login sync, sends a quiet time sync at most once per 30 seconds; a resume 20
    /// s after the last try is skipped, while one after 31 s sends. The timestamp is set before
    /// sending, so failures are throttled too, and errors are only logged. A successful response
    /// re-anchors server time through NetworkRequest.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (!paused && m_loginManager != null && m_loginManager.HasSynced)
        {
            if (m_lastTimeServerTriedSync.AddSeconds(30) < DateTime.UtcNow)
            {
                m_lastTimeServerTriedSync = DateTime.UtcNow;

                NetworkRequest("api/user/timesync",
                    null, null, (statusCode, errorResponse) =>
                    {
                        Debug.LogError("Error syncing time from server " + statusCode + ": " + errorResponse);
                    }, true);
            }
        }
    }

    /// <summary>
    /// Sets AR support to false and waits one frame before the boot sequence continues.
    /// </summary>
    private IEnumerator CheckARCompatibility()
    {
        m_isARSupported = false;
        yield return null;
    }
}
