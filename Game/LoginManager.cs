/*
 * Signs the player in to the REST backend and links social accounts to that backend account. When
 * the boot router reports the platform ready, it attaches backend and social event handlers, then
 * initialises the backend with the production host and default headers. StartLogin runs a
 * coroutine that waits for a connection and tries the saved login method. Both a failed social
 * step and a server rejection step the method down from Facebook to Google Play (Android only) to
 * device ID. The login method and social opt-in live in player prefs and are read back on every
 * access, so they survive restarts. Outcomes reach callers through the public events and the
 * LoginSucceeded, LoginFailed and UpgradeRequired flags.
 */
#define VERBOSE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class LoginManager : MonoBehaviour
{
    /// <summary>
    /// The numeric values matter because ServerLoginMethod stores them as ints in player prefs,
    /// where 0, the default, means DeviceId. OnServerLoginFail also decrements GooglePlay (1) to
    /// reach DeviceId (0), so reordering these members breaks both.
    /// </summary>
    public enum LoginMethod
    {
        DeviceId = 0,
        GooglePlay,
        Facebook,
    }

    /// <summary>
    /// Square edge in pixels written to the social singleton before a profile picture fetch;
    /// FetchFacebookProfilePicture picks HD because its local flag is true.
    /// </summary>
    private const int kProfilePictureSizeHD = 128;
    private const int kProfilePictureSizeSD = 64;

    /// <summary>
    /// Serialized as a bitmask of providers; the attribute draws each flag as a separate checkbox
    /// in the inspector.
    /// </summary>
    [SerializeField][MaskEnum(typeof(ZalnoviaSocial.ESocialProvider), MaskEnumAttribute.DisplayFormat.ShowAsBoolList)]
    private ZalnoviaSocial.ESocialProvider m_socialLoginProviders;

    /// <summary>
    /// Whatever the scene sets, OnPlatformInitialized overwrites this with Prod before the backend
    /// is built, and HostType reports the overwritten value.
    /// </summary>
    [SerializeField]
    private ZalnoviaBackend.HostType m_hostType;
    [SerializeField]
    private System.String m_devHost;
    [SerializeField]
    private System.String m_testHost;
    /// <summary>
    /// Read in OnPlatformInitialized; when it is null or empty, the GAME_REST_HOST environment
    /// variable supplies the host instead.
    /// </summary>
    [SerializeField]
    private System.String m_prodHost;
    [SerializeField]
    private System.String m_localHost;
    /// <summary>
    /// Sent as the Zalnovia-Data-Version default header on backend requests and exposed through
    /// DataVersion.
    /// </summary>
    [SerializeField]
    private int m_dataVersion;

    /// <summary>
    /// Raised at the end of OnServerLoginSuccess, after any automatic social linking has been
    /// started, with the backend response passed through unchanged.
    /// </summary>
    public event Action<IDictionary<System.String, System.Object>> ServerLoginSuccess;
    /// <summary>
    /// Raised only after the fallback chain is exhausted, that is, when a login using DeviceId or
    /// an unrecognised method fails.
    /// </summary>
    public event Action ServerLoginFail;
    public event Action<ZalnoviaSocial.ESocialProvider, IDictionary<System.String, System.Object>> AssociateSuccess;
    public event Action<ZalnoviaSocial.ESocialProvider, ZalnoviaBackend.AssociationError> AssociateFail;
    public event Action<ZalnoviaSocial.ESocialProvider, IDictionary<System.String, System.Object>, System.String> AssociateConflict;
    /// <summary>
    /// These result flags are cleared at the start of each DoLogin run and set by the server
    /// callbacks; m_upgradeRequired is set only in OnUpgradeRequired.
    /// </summary>
    private bool m_loginFailed = false;    
    private bool m_loginSucceeded = false;
    private bool m_upgradeRequired = false;
    /// <summary>
    /// True while SocialLogin waits for a social callback; DoLogin also waits for it to clear
    /// before starting, and either social login handler clears it.
    /// </summary>
    private bool m_waitingForSocialLogin = false;

    // We have a small cache for the profile images from FB
    private LruCache<System.String, Texture2D> m_profilePicCache = new LruCache<String, Texture2D>(10);
    /// <summary>
    /// Boot router subscriptions, disposed and cleared in Awake before re-subscribing and again in
    /// OnDestroy.
    /// </summary>
    private System.Collections.Generic.List<RouterSubscription> m_subscriptions = new System.Collections.Generic.List<RouterSubscription>();

    /// <summary>
    /// Calls to this method are compiled out unless VERBOSE is defined, as it is at the top of this
    /// file; the argument strings are then not built either.
    /// </summary>
    [System.Diagnostics.Conditional("VERBOSE")]
    private void Log(System.String message)
    {
        ZalnoviaCore.Log("LoginManager: " + message);
    }

    /// <summary>
    /// Disposes any existing subscriptions first, so running Awake again leaves one handler per
    /// boot code.
    /// </summary>
    void Awake()
    {
        foreach (RouterSubscription subscription in m_subscriptions)
        {
            subscription.Dispose();
        }

        m_subscriptions.Clear();

        // The debug panel and the platform may report in either order; OnPlatformInitialized also
        // calls OnDebugPanelInitialized, so the sections are registered whichever arrives first.
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnDebugPanelInitialized, BootCodes.BOOT_DebugPanelInitialized));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnPlatformInitialized, BootCodes.BOOT_PlatformInitialized));
    }

    /// <summary>
    /// Handlers are attached before the backend is initialised below, and OnDestroy detaches the
    /// same set.
    /// </summary>
    void OnPlatformInitialized()
    {
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ServerLogInSuccess += OnServerLoginSuccess;
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ServerLogInFail += OnServerLoginFail;
        ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateSuccess += OnAssociateSuccess;
        ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateFail += OnAssociateFail;
        ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateConflict += OnAssociateConflict;
        ZalnoviaSocial.NetworkLogInSuccess += OnSocialLoginSuccess;
        ZalnoviaSocial.NetworkLogInFail += OnSocialLoginFail;
        ZalnoviaSocial.NetworkLogOut += OnSocialLogout;

        OnDebugPanelInitialized();

        System.String hostUrl = null;
        // Any non-Prod host type set in the scene is replaced here, so CreateZalnoviaBackend
        // always receives Prod.
        if (m_hostType != ZalnoviaBackend.HostType.Prod)
        {
            Log("Forcing host type to Prod");
            m_hostType = ZalnoviaBackend.HostType.Prod;
        }        
        // The host is scene data; where the scene leaves it empty, GAME_REST_HOST names it.
        hostUrl = string.IsNullOrEmpty(m_prodHost) ? Environment.GetEnvironmentVariable("GAME_REST_HOST") : m_prodHost;

        // The instance passed in comes from the overridable CreateZalnoviaBackend, so a subclass
        // can supply its own REST backend.
        ZalnoviaSingleton<ZalnoviaBackend>.Get.Init<ZalnoviaBackend_RESTAPI>(CreateZalnoviaBackend(hostUrl));

        // Set the app version and data version headers for requests
        ZalnoviaSingleton<ZalnoviaBackend>.Get.SetDefaultHeader("Zalnovia-App-Version", ZalnoviaBackend_RESTAPI_Helpers.GetSafeAppVersion());
        // GetSafeAppVersion above throws when the bundle version has fewer than two parts; that
        // abandons this method after Init has already run and before either header is set.
        ZalnoviaSingleton<ZalnoviaBackend>.Get.SetDefaultHeader("Zalnovia-Data-Version", m_dataVersion.ToString());
    }

    /// <summary>
    /// Unregisters before registering, so repeated calls from the boot event and from
    /// OnPlatformInitialized leave a single copy of each section.
    /// </summary>
    void OnDebugPanelInitialized()
    {
        if (ZalnoviaSingleton<DebugPanel>.Exists == true)
        {
            DebugPanel.UnregisterSection("Network Manager");
            DebugPanel.UnregisterSection("Social Manager");

            DebugPanel.RegisterSection("Network Manager", 90, RenderDebugPanel);
            DebugPanel.RegisterSection("Social Manager", 90, RenderDebugPanelSocial);
        }
    }

    /// <summary>
    /// Detaches every handler OnPlatformInitialized attached; the backend ones are removed only
    /// while the backend singleton still exists.
    /// </summary>
    void OnDestroy()
    {
        if (ZalnoviaSingleton<DebugPanel>.Exists == true)
        {
            DebugPanel.UnregisterSection("Network Manager");
            DebugPanel.UnregisterSection("Social Manager");
        }

        if (ZalnoviaSingleton<ZalnoviaBackend>.Exists == true)
        {
            ZalnoviaSingleton<ZalnoviaBackend>.Get.ServerLogInFail -= OnServerLoginFail;
            ZalnoviaSingleton<ZalnoviaBackend>.Get.ServerLogInSuccess -= OnServerLoginSuccess;
            ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateSuccess -= OnAssociateSuccess;
            ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateFail -= OnAssociateFail;
            ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateConflict -= OnAssociateConflict;
        }

        ZalnoviaSocial.NetworkLogInSuccess -= OnSocialLoginSuccess;
        ZalnoviaSocial.NetworkLogInFail -= OnSocialLoginFail;
        ZalnoviaSocial.NetworkLogOut -= OnSocialLogout;

        foreach (RouterSubscription subscription in m_subscriptions)
        {
            subscription.Dispose();
        }

        m_subscriptions.Clear();
    }

    /// <summary>
    /// Ends any SocialLogin wait. A GPGS success is saved as the boot preference, and any
    /// non-Facebook success stores social as enabled (prefs value 1), which lets later DoLogin runs
    /// prompt for GPGS.
    /// </summary>
    protected virtual void OnSocialLoginSuccess(ZalnoviaSocial.ESocialProvider provider)
    {
        m_waitingForSocialLogin = false;

        if (provider == ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices)
        {
            // If the user got through GPGS login, assume that that User wants to get Social login on boot
            ZalnoviaSaveManager<Save>.Current.m_googlePlayLoginEnabled = true;
            SaveManager.Save();
        }

        if (provider != ZalnoviaSocial.ESocialProvider.k_eFacebook)
        {
            IsSocialEnabled = true;
        }
    }

    /// <summary>
    /// For non-Facebook providers a failure records a choice only when none exists yet: null
    /// becomes false, while an earlier true or false is kept.
    /// </summary>
    protected virtual void OnSocialLoginFail(ZalnoviaSocial.ESocialProvider provider)
    {
        m_waitingForSocialLogin = false;

        if (provider != ZalnoviaSocial.ESocialProvider.k_eFacebook)
        {
            if (IsSocialEnabled.HasValue == false)             
            {
                IsSocialEnabled = false;
            }            
        }
    }

    /// <summary>
    /// Logging out of a non-Facebook provider stores false (-1 in prefs), so DoLogin stops
    /// prompting for GPGS; a GPGS logout also clears the boot flag in the save.
    /// </summary>
    protected virtual void OnSocialLogout(ZalnoviaSocial.ESocialProvider provider)
    {
        if (provider != ZalnoviaSocial.ESocialProvider.k_eFacebook)
        {
            IsSocialEnabled = false; // Consider this a permanent disablement
        }        


        if (provider == ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices)
        {
            ZalnoviaSaveManager<Save>.Current.m_googlePlayLoginEnabled = false;
            SaveManager.Save();
        }
    }

    protected virtual void OnServerLoginSuccess(bool isNewUser, IDictionary<System.String, System.Object> response)
    {
        Log("OnServerLoginSuccess, newUser=" + isNewUser);
        m_loginSucceeded = true;
        m_loginFailed = false;
        m_upgradeRequired = false;
        
        // Try to automatically associate with FB if we used the device login
        if ((ServerLoginMethod == LoginMethod.DeviceId) &&
            ZalnoviaSingleton<ZalnoviaBackend>.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eFacebook))
        {
            // Logs into Facebook on the social side when the backend reports this device-ID
            // account is already linked to it.
            ZalnoviaSingleton<ZalnoviaSocial>.Get.LogIn(ZalnoviaSocial.ESocialProvider.k_eFacebook, false);
        }

        // Also associate with GPGS
        if (ZalnoviaSingleton<ZalnoviaSocial>.Get.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices) &&
            !ZalnoviaSingleton<ZalnoviaBackend>.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices))
        {
            // Associate runs as a coroutine, so linking is requested after this method returns and
            // its result arrives through OnAssociateSuccess or OnAssociateFail.
            Associate(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices);
        }

        // The event fires after any social login or association has been started, not after either
        // completes.
        if (ServerLoginSuccess != null)
        {
            ServerLoginSuccess(response);
        }
    }
    
    /// <summary>
    /// Rejections walk the fallback chain instead of being reported: each retry lowers the saved
    /// method and calls StartLogin, and only a DeviceId failure sets the flags and raises
    /// ServerLoginFail.
    /// </summary>
    protected virtual void OnServerLoginFail(ZalnoviaBackend.AuthenticationError error, ZalnoviaBackend.PublicPlayerData playerData, IDictionary<System.String, System.Object> data)
    {
        ZalnoviaCore.LogWarning("LoginManager: Server login fail, error=" + error);
        // Special case for Facebook token expiry
        switch (ServerLoginMethod)
        {
            case LoginMethod.Facebook:
                LoginMethod newLoginMethod = LoginMethod.GooglePlay; 
                if (Application.platform != RuntimePlatform.Android)
                {
                    // Enum arithmetic: GooglePlay (1) minus one is DeviceId (0).
                    newLoginMethod--; // Only Android has GPS so drop straight to device ID login elsewhere
                }
                ServerLoginMethod = newLoginMethod;
                // The new method is saved before StartLogin, so DoLogin reads it on its first
                // pass.
                StartLogin();
                break;
            case LoginMethod.GooglePlay:
                ServerLoginMethod = LoginMethod.DeviceId;
                StartLogin();
                break;
            default:
                m_loginSucceeded = false;
                m_loginFailed = true;
                if (ServerLoginFail != null)
                {
                    ServerLoginFail();
                }
                break;

        }
    }
    
    /// <summary>
    /// Shows a localised dialog whose button opens the store listing and then calls this method
    /// again, so the dialog is shown anew after each press.
    /// </summary>
    protected virtual void OnUpgradeRequired()
    {
        // Default upgrade process: provide a message and open the Play Store
        // (This, of course, should only happen on Android)
        const System.String UPGRADE_BUTTON_LABEL_NAME = "BUTTON_GO_TO_PLAY_STORE";
        const System.String TITLE_LABEL_NAME        = "SYSTEM_APP_UPGRADE_REQUIRED_TITLE";
        const System.String MESSAGE_LABEL_NAME      = "SYSTEM_APP_UPGRADE_REQUIRED_MESSAGE";
        System.String upgradeButton = ZalnoviaCore.Localise(UPGRADE_BUTTON_LABEL_NAME);
		
		ZalnoviaCore.ShowSystemDialog(
			ZalnoviaCore.Localise(TITLE_LABEL_NAME), 
			ZalnoviaCore.Localise(MESSAGE_LABEL_NAME), 
			upgradeButton, null,
			(bool bOK) =>
			{
				Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.racinggame");
				OnUpgradeRequired();
			});
            
        // Set as soon as the dialog is requested; DoLogin and OnServerLoginSuccess clear it again.
        m_upgradeRequired = true;
    }

    /// <summary>
    /// Returns at once; the outcome comes later through the backend association events.
    /// </summary>
    public void Associate(ZalnoviaSocial.ESocialProvider provider, string accessToken = null)
    {
        StartCoroutine(DoAssociate(provider, accessToken));
    }

    /// <summary>
    /// With no token given, it logs into the provider first if needed and then reads the provider's
    /// token. If that social login fails, nothing is sent and no association event fires. Providers
    /// other than Facebook and GPGS send nothing either.
    /// </summary>
    private IEnumerator DoAssociate(ZalnoviaSocial.ESocialProvider provider, string accessToken = null)
    {
        if (accessToken == null)
        {
            // Currently need to be logged in to Social to associate
            if (!ZalnoviaSingleton<ZalnoviaSocial>.Get.IsLoggedIn(provider))
            {
                yield return StartCoroutine(SocialLogin(provider));
            }
        }

        if (accessToken != null || ZalnoviaSingleton<ZalnoviaSocial>.Get.IsLoggedIn(provider))
        {
            Log("Associating " + provider);

            if (accessToken == null)
            {
                accessToken = ZalnoviaSingleton<ZalnoviaSocial>.Get.AccessToken(provider);
            }

            if (provider == ZalnoviaSocial.ESocialProvider.k_eFacebook)
            {
                ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateFacebook(accessToken, true);
            }
            else if (provider == ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices)
            {
                ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociatePlayGameServices(accessToken, true);
            }
        }
    }

    /// <summary>
    /// A Facebook association always makes Facebook the saved method, while GPGS replaces only
    /// DeviceId. For example, a saved Facebook method plus a GPGS association stays Facebook.
    /// </summary>
    protected virtual void OnAssociateSuccess(ZalnoviaSocial.ESocialProvider provider, IDictionary<System.String, System.Object> response)
    {
        Log("Associate succeeded");
        LoginMethod oldMethod = ServerLoginMethod;
        if (provider == ZalnoviaSocial.ESocialProvider.k_eFacebook)
        {
            ServerLoginMethod = LoginMethod.Facebook;
        }
        else if ((provider == ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices) && (oldMethod == LoginMethod.DeviceId))
        {
            // Don't overwrite Facebook, since that's the preferred login method
            ServerLoginMethod = LoginMethod.GooglePlay;
        }

        if (AssociateSuccess != null)
        {
            AssociateSuccess(provider, response);
        }
    }

    protected virtual void OnAssociateFail(ZalnoviaSocial.ESocialProvider provider, ZalnoviaBackend.AssociationError error)
    {
        Log("Associate failed: "+error);
        // Logout the social provider since we couldn't associate a new player's accounts with that login credential
        if (error == ZalnoviaBackend.AssociationError.ANOTHER_USER_ALREADY_EXIST)
        {
            ZalnoviaSingleton<ZalnoviaSocial>.Get.LogOut(provider);
        }

        if (AssociateFail != null)
        {
            AssociateFail(provider, error);
        }
    }

    /// <summary>
    /// Only forwards the conflict and the new token to subscribers; nothing here resolves it.
    /// </summary>
    protected virtual void OnAssociateConflict(ZalnoviaSocial.ESocialProvider provider, IDictionary<System.String, System.Object> response, System.String newAccessToken)
    {
        Log("Associate conflict");
        if (AssociateConflict != null)
        {
            AssociateConflict(provider, response, newAccessToken);
        }
    }

    /// <summary>
    /// Public entry point, also used by OnServerLoginFail for retries; each call starts a separate
    /// coroutine.
    /// </summary>
    public void StartLogin()
    {
        StartCoroutine(DoLogin());
    }

    private IEnumerator DoLogin()
    {
        Log("DoLogin...");

        // The loop below polls once per frame until the backend is connected and no social login
        // is in flight, so a retry never overlaps a pending social prompt.
        ZalnoviaBackend backend = ZalnoviaSingleton<ZalnoviaBackend>.Get;

        // Wait till we're ready
        while (!backend.IsConnected || m_waitingForSocialLogin)
        {
            yield return null;
        }

        // Cleared only after the wait, so results from an earlier attempt stay readable while this
        // one waits.
        m_loginSucceeded = false;
        m_loginFailed = false;
        m_upgradeRequired = false;

        // Do social login
        ZalnoviaSocial social = ZalnoviaSingleton<ZalnoviaSocial>.Get;
        Log("Starting login...");
        bool loginTriggered = false;
        // Ends once a backend login request is sent. Each failed social step saves a lower method
        // and loops, so there are at most three passes: Facebook, GooglePlay, DeviceId.
        while (!loginTriggered)
        {
            // Read from prefs on every pass, which picks up the downgrade written in the previous
            // one.
            LoginMethod loginMethod = ServerLoginMethod;
            
            Log("Attempting login via " + loginMethod);
            switch (loginMethod)
            {
                case LoginMethod.Facebook:
                    yield return StartCoroutine(SocialLogin(ZalnoviaSocial.ESocialProvider.k_eFacebook));
                    if (social.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eFacebook))
                    {
                        Log("Logged into FB, attempting backend FB login");
                        backend.LogInWithFacebook(ZalnoviaSingleton<ZalnoviaSocial>.Get.AccessToken(ZalnoviaSocial.ESocialProvider.k_eFacebook), true);
                        loginTriggered = true;
                    }
                    else
                    {
                        Log("Failed FB login, retrying with new method");
                        ServerLoginMethod = Application.platform != RuntimePlatform.Android ? LoginMethod.DeviceId : LoginMethod.GooglePlay;
                    }
                    break;
                case LoginMethod.GooglePlay:
                    // Only attempt GPGS login the first time if the user has been through it before
                    if (!IsSocialEnabled.HasValue || IsSocialEnabled.Value)
                    {
                        // The prompt is skipped only when the player turned social off (false);
                        // null (never tried) and true both attempt it.
                        yield return StartCoroutine(SocialLogin(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices));
                    }
                    // Checked even when the prompt was skipped, so a session already logged in to
                    // GPGS still uses it for the backend.
                    if (social.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices))
                    {
                        Log("Logged into GPGS, attempting backend login");
                        backend.LogInWithPlayGameServices(ZalnoviaSingleton<ZalnoviaSocial>.Get.AccessToken(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices), true);
                        loginTriggered = true;
                    }
                    else
                    {
                        Log("Failed GPGS login, retrying with device ID");
                        ServerLoginMethod = LoginMethod.DeviceId;
                    }
                    break;
                case LoginMethod.DeviceId:
                default:
                    Log("Logging in with device ID");
                    // Device ID needs no social step, which makes it the case that ends the loop;
                    // unrecognised values read from prefs land here too.
                    backend.LogInWithDeviceId();
                    loginTriggered = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Do a social login if we're not already logged in.
    /// </summary>
    private IEnumerator SocialLogin(ZalnoviaSocial.ESocialProvider provider)
    {
        // Does nothing if already logged in; otherwise it sets the wait flag, starts the login and
        // yields each frame until a social login handler clears the flag.
        if (!ZalnoviaSingleton<ZalnoviaSocial>.Get.IsLoggedIn(provider))
        {
            ZalnoviaSocial.NetworkLogInSuccess += OnSocialLoginSuccess;
            ZalnoviaSocial.NetworkLogInFail += OnSocialLoginFail;
            m_waitingForSocialLogin = true;
            Log("Logging into social provider " + provider);
            ZalnoviaSingleton<ZalnoviaSocial>.Get.LogIn(provider, false);
            while (m_waitingForSocialLogin == true)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Cache hits call back synchronously. Misses call back when the social layer delivers and then
    /// cache the texture. A null or empty ID calls back with null at once.
    /// </summary>
    public void FetchFacebookProfilePicture(System.String facebookID, Action<Texture2D> completedAction)
    {
        bool isLargeProfilePic = true;

        if (string.IsNullOrEmpty(facebookID) == false)
        {
            // We keep a small LRU cache of images we've been requested for in this session to make transitioning
            // between tabs more snappy - but we don't persist them as we don't care that much and don't want storage issues
            Texture2D fromCache = null;
            // Cached null entries don't count as hits, so an ID whose fetch returned null is
            // fetched again on the next request.
            if (m_profilePicCache.TryGetValue(facebookID, out fromCache) == true && fromCache != null)
            {
                if (completedAction != null)
                {
                    completedAction(fromCache);
                }
            }
            else
            {
                // Get desired picture width and height.
                int pictureSize = isLargeProfilePic ? kProfilePictureSizeHD : kProfilePictureSizeSD;
                // Width and height are set on the shared social singleton, so they apply to this
                // fetch and to any later one that doesn't set them.
                ZalnoviaSingleton<ZalnoviaSocial>.Get.m_sFacebookUserPictureWidth = pictureSize;
                ZalnoviaSingleton<ZalnoviaSocial>.Get.m_sFacebookUserPictureHeight = pictureSize;

                ZalnoviaSingleton<ZalnoviaSocial>.Get.FetchFacebookProfilePic(facebookID, (Texture2D texture) =>
                        {
                            if (null == texture)                           
                                Log("Facebook return a null Texture2D for ID: " + facebookID);
                            
                            if (completedAction != null)
                            {
                                completedAction(texture);                                
                            }

                            // Stored after the callback has run; null textures are stored too but
                            // are skipped by the lookup above.
                            m_profilePicCache.Add(facebookID, texture);
                        });
            }
        }
        else
        {
            if (completedAction != null)
            {
                completedAction(null);
            }
        }
    }
    public void ClearFacebookProfilePicCache()
    {
        m_profilePicCache.Clear();
    }

    /// <summary>
    /// Builds a label such as "123 (host) (FB: N/A)". A missing user or social ID appears as N/A,
    /// and each provider part is added only when the backend reports that association.
    /// </summary>
    public System.String GetUserIdString()
    {
        StringBuilder sb = new StringBuilder();
        if (System.String.IsNullOrEmpty(ZalnoviaSingleton<ZalnoviaBackend>.Get.UserId) == false)
        {
            sb.Append(ZalnoviaSingleton<ZalnoviaBackend>.Get.UserId);
        }
        else
        {
            sb.Append("N/A");
        }

        sb.AppendFormat(" ({0})", ZalnoviaSingleton<ZalnoviaBackend>.Get.Host.ToString());

        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eFacebook))
        {
            const System.String missingId = "N/A";
            System.String socialId = ZalnoviaSingleton<ZalnoviaSocial>.Get.PlayerUser.SocialId(
                    ZalnoviaSocial.ESocialProvider.k_eFacebook);
            sb.Append(" (FB: " + (System.String.IsNullOrEmpty(socialId) == false ? socialId : missingId) + ")");
        }
        
        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices))
        {
            const System.String missingId = "N/A";
            System.String socialId = ZalnoviaSingleton<ZalnoviaSocial>.Get.PlayerUser.SocialId(
                    ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices);
            sb.Append(" (GP: " + (System.String.IsNullOrEmpty(socialId) == false ? socialId : missingId) + ")");
        }
        
        return sb.ToString();
    }

    public bool IsAssociated(ZalnoviaSocial.ESocialProvider provider)
    {
        return ZalnoviaSingleton<ZalnoviaBackend>.Get.IsAssociated;
    }

    private void RenderDebugPanel()
    {
    }

    private void RenderDebugPanelSocial()
    {
    }

    public bool LoginSucceeded
    {
        get
        {
            return m_loginSucceeded;
        }
    }

    public bool LoginFailed
    {
        get
        {
            return m_loginFailed;
        }
    }

    public bool UpgradeRequired
    {
        get
        {
            return m_upgradeRequired;
        }
    }
    
    /// <summary>
    /// Whether the user has turned off social login since first launch (null means we haven't tried social login before, perform a once-off login)
    /// </summary>
    private bool? IsSocialEnabled
    {
        get
        {
            // Three-state value in prefs: 0, which is also the default when unset, means null, 1
            // means true and any other value means false; the setter writes -1 for false.
            int storedState = ZalnoviaPlayerPrefs.GetInt("SocialEnabled", 0, true);
            if (storedState == 0)
            {
                return null;
            }

            return storedState == 1;
        }
        set
        {
            ZalnoviaPlayerPrefs.SetInt("SocialEnabled", value.HasValue ? (value.Value ? 1 : -1) : 0, true);
        }
    }

    public LoginMethod ServerLoginMethod
    {
        get
        {
            // Unset prefs read as 0, so a fresh install starts with DeviceId.
            return (LoginMethod)ZalnoviaPlayerPrefs.GetInt("LoginMethod", 0, true);
        }
        set
        {
            Log("Setting login method to " + value);
            ZalnoviaPlayerPrefs.SetInt("LoginMethod", (int)value, true);
        }
    }

    public System.String UserId
    {
        get
        {
            return ZalnoviaSingleton<ZalnoviaBackend>.Get.UserId;
        }
    }

    public System.String Host
    {
        get
        {
            return ZalnoviaSingleton<ZalnoviaBackend>.Get.Host;
        }
    }

    public int DataVersion
    {
        get
        {
            return m_dataVersion;
        }
    }

    public ZalnoviaBackend.HostType HostType
    {
        get
        {
            return m_hostType;
        }
    }

    /// <summary>
    /// Virtual factory; it passes an empty offline cache list and m_hostType, which
    /// OnPlatformInitialized has already forced to Prod.
    /// </summary>
    protected virtual ZalnoviaBackend_RESTAPI CreateZalnoviaBackend(System.String hostUrl)
    {
        return new ZalnoviaBackend_RESTAPI(m_hostType, hostUrl, new List<IOfflineRequestCache>(), null);
    }
}
