/*
 * Connects the game to Helpshift support and campaigns and to Firebase Cloud Messaging. Awake
 * installs the Helpshift SDK and gets the campaigns and inbox instances. It logs into Helpshift on
 * backend login, or right away if already logged in, and starts an asynchronous Firebase check
 * that, on success, subscribes to token and message events. Firebase tokens and tokens from
 * RegisterDeviceToken go to Helpshift, and messages whose data origin is "helpshift" go to the
 * SDK. Each FAQ or conversation screen gets its config from SetupHelpshiftConfig, which logs in
 * again and gathers metadata from UpdateMetadata subscribers. The unread campaign count comes back
 * through CampaignsDelegate and is cached for InboxUnreadMessageCount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Firebase;
using Firebase.Messaging;
using Helpshift;
using Helpshift.Campaigns;

/// <summary>
/// Receives campaign unread counts from Helpshift and stores them on the singleton; int.Parse
/// throws FormatException on a non-numeric count, whereas didReceiveUnreadMessagesCount below uses
/// TryParse.
/// </summary>
class CampaignsDelegate : HelpshiftCampaignsListener
{
    public void didReceiveUnreadMessagesCount(String count)
    {
        ZalnoviaSupport.Get.UpdateInboxMessageCount(int.Parse(count));
    }
}

public class ZalnoviaSupport : ZalnoviaSingleton<ZalnoviaSupport>
{
    public string m_sHelpshiftApiKey = string.Empty;
    public string m_sHelpshiftDomain = string.Empty;
    public string m_sHelpshiftAppId = string.Empty;
    /// <summary>
    /// Gates RegisterDeviceToken; OnTokenReceived forwards Firebase tokens to Helpshift whatever
    /// this flag holds.
    /// </summary>
    public bool m_bEnableHelpshiftPushNotifications = true;
    public bool m_bRegisterForPushNotifications = true;
    public bool m_bAllowRequestPermissionFromUser = true;
    public string m_sAppGCMSenderId = string.Empty;
    public string m_sSupportEmailAddress = "support@studio.example";
    public string m_sSupportEmailTitle = string.Empty;
    /// <summary>
    /// Filled in Awake from the localised text for the email introduction.
    /// </summary>
    string m_sSupportEmailBody = string.Empty;
    /// <summary>
    /// When true, SetupHelpshiftConfig adds the full-privacy and no-contact-us options.
    /// </summary>
    public bool m_bEnableCOPPAMode = false;

    Helpshift.HelpshiftSdk m_helpshiftSdk = null;
    Helpshift.Campaigns.HelpshiftCampaigns m_helpshiftCampaigns = null;

    /// <summary>
    /// Called each time a config is built; subscribers add entries to the dictionary and tags to
    /// the list they are given.
    /// </summary>
    public event System.Action< Dictionary< string, object >, List< string > > UpdateMetadata;

    private HelpshiftInbox m_helpshiftInbox = null;

    void Awake()
    {
        m_helpshiftSdk = global::Helpshift.HelpshiftSdk.getInstance();
        m_helpshiftSdk.install();

        m_helpshiftCampaigns = global::Helpshift.Campaigns.HelpshiftCampaigns.getInstance();
        m_helpshiftInbox = global::Helpshift.HelpshiftInbox.getInstance();
        // The listener is set here in Awake, ahead of the count request that Start makes.
        m_helpshiftCampaigns.SetCampaignsDelegate(new CampaignsDelegate());

        // If the backend is already logged in, the handler runs now with no response; otherwise it
        // runs on each later login success.
        if (!ZalnoviaBackend.Get.IsLoggedIn)
            ZalnoviaBackend.Get.ServerLogInSuccess += OnServerLogInSuccess;
        else
            OnServerLogInSuccess(false,null);

        m_sSupportEmailBody = ZalnoviaCore.Localise("EMAIL_INTRODUCTION");

        // The check runs asynchronously; only an Available status subscribes the messaging
        // handlers, and any other status is logged as an error.
        Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
            {
                var dependencyStatus = task.Result;
                if (dependencyStatus == Firebase.DependencyStatus.Available)
                {
                    OnFirebaseStarted();
                }
                else
                    ZalnoviaCore.LogError(String.Format("ZalnoviaSupport[Firebase]: Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            });
    }

    void Start()
    {
        // The reply arrives later through CampaignsDelegate, which calls UpdateInboxMessageCount.
        m_helpshiftCampaigns.RequestUnreadMessagesCount();
                
        if (m_bEnableHelpshiftPushNotifications == true && m_bRegisterForPushNotifications == true)
        {

        }
    }

    void OnDestroy()
    {
        m_helpshiftSdk = null;
        m_helpshiftCampaigns = null;

        // Unsubscribes only while the backend singleton still exists.
        if (ZalnoviaBackend.Exists)
            ZalnoviaBackend.Get.ServerLogInSuccess -= OnServerLogInSuccess;

        
        // Removing a handler that was never added, as when Firebase never started, leaves a C#
        // event unchanged.
        FirebaseMessaging.MessageReceived -= OnMessageReceived;
        FirebaseMessaging.TokenReceived -= OnTokenReceived;
        
    }

    void OnApplicationQuit()
    {
        m_helpshiftSdk.onApplicationQuit();
    }

    void Update()
    {

    }

    public void Login()
    {
        // Helpshift user built from the backend user id and the social player alias, with an empty
        // second argument.
        var loginUser = new HelpshiftUser.Builder(ZalnoviaBackend.Get.UserId, string.Empty)
        .setName(ZalnoviaSocial.Get.PlayerAlias)
        .build();

		m_helpshiftSdk.login(loginUser);
    }

    // Callback method for Helpshift SDK session start event.
    public void helpshiftSessionBegan(string msg)
    {
        ZalnoviaCore.Log("ZalnoviaSupport[Helpshift] Helpshift session start");
    }

    // Callback method for Helpshift SDK session end event.
    public void helpshiftSessionEnded(string msg)
    {
        ZalnoviaCore.Log("'ZalnoviaSupport[Helpshift] Helpshift session end");
    }

    public void didReceiveUnreadMessagesCount(string count)
    {
        Debug.Log("ZalnoviaSupport[Helpshift] : Message count received : " + count);
        // TryParse writes 0 on failure, so a bad count resets the cached value to 0.
        int.TryParse(count, out m_campaignMessageCount);
    }

     
    void OnServerLogInSuccess(bool isNewPlayer, IDictionary<string,object> response){
        ZalnoviaCore.Log("ZalnoviaSupport[Helpshift]: ZalnoviaBackend logged in, setting user id to:" + ZalnoviaBackend.Get.UserId);
        // Three-argument login with the backend id and two empty strings, unlike the builder-based
        // Login above.
        m_helpshiftSdk.login(ZalnoviaBackend.Get.UserId, string.Empty, string.Empty);

    }

    //------------------------ FIREBASE -------------------
    void OnFirebaseStarted()
    {
        ZalnoviaCore.Log("ZalnoviaSupport[Firebase] : Firebase has started");
        InitializeFirebaseMessaging();
    }

    void InitializeFirebaseMessaging()
    {
        ZalnoviaCore.Log("ZalnoviaSupport[Firebase] : Firebase Messaging initialized");
        // Turns off automatic token generation at initialisation.
        FirebaseMessaging.TokenRegistrationOnInitEnabled = false;
        FirebaseMessaging.MessageReceived += OnMessageReceived;
        FirebaseMessaging.TokenReceived += OnTokenReceived;
    }
    
    public virtual void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        ZalnoviaCore.Log("ZalnoviaSupport[Firebase] : Received firebase messaging token " + token.Token);
        m_helpshiftSdk.registerDeviceToken(token.Token);
    }

    public virtual void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        ZalnoviaCore.Log("ZalnoviaSupport[Firebase] : Messaged Received");

        IDictionary< string, string > data = e.Message.Data;
        // Only messages whose origin is "helpshift" go to the SDK; all others are logged and
        // ignored.
        if (data.ContainsKey("origin")
         && data[ "origin" ].Equals("helpshift"))
        {
            // The string values are copied into an object-valued dictionary, the type
            // handlePushNotification takes.
            Dictionary< string, object > helpshiftNotification = new Dictionary< string, object >();
            foreach (string key in data.Keys)
            {
                helpshiftNotification.Add(key, data[key]);
            }

            m_helpshiftSdk.handlePushNotification(helpshiftNotification);
            return;
        }
    }

    public void RegisterDeviceToken(string token)
    {
        ZalnoviaCore.Log("ZalnoviaSupport[Helpshift] - RegisterDeviceToken - " + token);
        // When push is disabled the token is logged only; otherwise it is registered and the user
        // logged in.
        if (m_bEnableHelpshiftPushNotifications == true)
        {
            ZalnoviaCore.Log("ZalnoviaSupport[Helpshift]: registering device for helpshift push notifications.");
            m_helpshiftSdk.registerDeviceToken(token);
            Login();
        }
    }
    //------------------------ INTEGRATION: HELPSHIFT ---------
    public void ShowFAQ()
    {   
        ZalnoviaCore.Log("DGS Show Faq");
        ZalnoviaCore.Log("DGS Helpshift sdk is " + m_helpshiftSdk.ToString());
        Dictionary< string, object > config = SetupHelpshiftConfig();
        m_helpshiftSdk.showFAQs(config);

    }

    public void ShowFAQSection(string section)
    {
        Dictionary< string, object > config = SetupHelpshiftConfig();

        m_helpshiftSdk.showFAQSection(section, config);

    }

    public void ShowFAQQuestion(string question)
    {
        Dictionary< string, object > config = SetupHelpshiftConfig();
        m_helpshiftSdk.showSingleFAQ(question, config);

    }

    public void ShowConversation()
    {

        Dictionary< string, object > config = SetupHelpshiftConfig();
        m_helpshiftSdk.showConversation(config);
    }

    public void ShowInbox()
    {
        // Uses an empty config rather than SetupHelpshiftConfig, so opening the inbox neither logs
        // in nor sends metadata.
        Dictionary< string, object > config = new Dictionary< string, object >();
        m_helpshiftCampaigns.ShowInbox(config);
    }

	/// <summary>
	/// Written by UpdateInboxMessageCount and by didReceiveUnreadMessagesCount; starts at 0.
	/// </summary>
	private int m_campaignMessageCount = 0;
    public int InboxUnreadMessageCount()
    {
		return m_campaignMessageCount;
    }

    /// <summary>
    /// Only requests a refresh; the cached count changes when the delegate reply arrives.
    /// </summary>
    public void ExitCampaigns()
    {
        //reload count..
        m_helpshiftCampaigns.RequestUnreadMessagesCount();
    }

    public void UpdateInboxMessageCount(int count)
    {
        m_campaignMessageCount = count;
    }

    public void InboxMessageRead()
    {
        m_helpshiftCampaigns.RequestUnreadMessagesCount();

    }

    public  void SetCampaignUserProperties(Dictionary< string, object > userProps)
    {
        m_helpshiftCampaigns.AddProperties(userProps);
    }
   
    /// <summary>
    /// Logs in on every call, then builds the config. For example, a subscriber adding "level"=5
    /// and tag "vip" gives {"hs-custom-metadata": {"level": 5, "hs-tags": ["vip"]}}. A subscriber
    /// that adds "hs-tags" itself while also adding tags makes Add throw ArgumentException.
    /// </summary>
    Dictionary< string, object > SetupHelpshiftConfig()
    {
        Login();
        Dictionary<string, object> metadata = new Dictionary<string, object>();
        List<string> tagsList = new List<string>();

        if (UpdateMetadata != null)
            UpdateMetadata(metadata, tagsList);

        // With no tags, "hs-tags" is left out entirely rather than sent as an empty array.
        if (tagsList.Count > 0)
        {
            metadata.Add("hs-tags", tagsList.ToArray());
        }

        Dictionary< string, object > config = new Dictionary< string, object >();
        config.Add("hs-custom-metadata", metadata);


        if (m_bEnableCOPPAMode == true)
        {
            config.Add("enableFullPrivacy", "yes");
            config.Add("enableContactUs", "no");
        }

        return config;
    }

    public List<HelpshiftInboxMessage> GetAllInboxMessages()
    {
        // Returns a new empty list when the inbox instance is unset.
        if(m_helpshiftInbox != null)
        {
            return m_helpshiftInbox.GetAllInboxMessages();
        }
        return new List<HelpshiftInboxMessage>();
    }

    public HelpshiftInboxMessage GetInboxMessage(string messageId)
    {
        return m_helpshiftInbox.GetInboxMessage(messageId);
    }

    public void MarkMessageAsRead(string messageId)
    {
        m_helpshiftInbox.MarkInboxMessageAsRead(messageId);
    }

    public void MarkMessageAsSeen(string messageId)
    {
        m_helpshiftInbox.MarkInboxMessageAsSeen(messageId);
    }

    public void DeleteInboxMessage(string messageId)
    {
        m_helpshiftInbox.DeleteInboxMessage(messageId);
    }

    /// <summary>
    /// Exposes the SDK instance; it is null after OnDestroy.
    /// </summary>
    public Helpshift.HelpshiftSdk Helpshift
    {
        get { return m_helpshiftSdk; }
    }
}
