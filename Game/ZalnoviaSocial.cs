using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.IO;
using FB = Facebook.Unity.FB;

public class ZalnoviaSocial: ZalnoviaSingleton<ZalnoviaSocial>
{
	// ======================================================
	// Constants
	// ======================================================
	#region Constants
	
	#region Facebook Constants
	private const string k_sFBUserFieldsFormat				= "id,name,gender,locale,picture.width({0}).height({1})";
	#endregion

	public const string k_sDefaultPlayerAlias				= "Player";
	public const string k_sDefaultAnonymousAlias			= "anonymous";
	
	#endregion
	// ======================================================
	// Nested Classes
	// ======================================================
	#region Nested Classes

	public delegate void						Action<T1, T2, T3, T4, T5>	(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

	[System.Serializable]
	public class GooglePlayGamesItem
	{
		public string							m_sTitle;
		public string							m_nUniqueId;
	}

	[System.Flags]
	public enum ESocialProvider
	{
		k_eNone									= 0,		// No providers.
		k_eUnassigned							= 1 << 0,	// To allow for remote-control from within the game.
		k_eFacebook  							= 1 << 1, 	// Facebook OpenGraph online social network.
		k_eTwitter   							= 1 << 2, 	// Twitter social messaging service.
		k_eGameCenter							= 1 << 3, 	// Game centre social network and leaderboards on IOS.
		k_eGameCircle							= 1 << 4, 	// Game circle social network and leaderboards on Amazon Fire.
		k_eGooglePlayGameServices				= 1 << 5,	// Google Play Game Services social network and leaderboards.
		k_eShare								= 1 << 6,	// Share mechanism for sharing content via SMS, e-mail etc.
		k_eGetSocial							= 1 << 7,	// Awesome social APIs network.
		k_eAmazon								= 1 << 8,	// Amazon social network.
		k_eAll                          		= 268435455
	}

	public enum EScoreSortOrder
	{
		k_eLowToHigh,
		k_eHighToLow
	}

	public enum EScoreFormatType
	{
		k_eInteger,
		k_eFixedPoint1DP,
		k_eFixedPoint2DP,
		k_eFixedPoint3DP,
		k_eElapsedTimeMin,
		k_eElapsedTimeSec,
		k_eElapsedTimeHun,
		k_eMoneyWhole,
		k_eMoney2DP
	}

	// user gender type for caching
	public enum ESocialUserGender
	{
		k_eUnknown								= 0,
		k_eFemale								= 1,
		k_eMale									= 2
	}

	public enum EAudienceFilter
	{
		k_eAll                      = 0,
  		k_eAppUsers                 = (1 << 0),
  		k_eAppNonUsers              = (1 << 1),
	}

	[System.Serializable]
	public class Score
	{
		public ESocialProvider					m_eProvider;
		public long								m_nValue;
		public int								m_nZalnoviaUserID;
		[NonSerialized]
		public Dictionary<string, object>		m_fbScore;
		[NonSerialized]
		public UnityEngine.SocialPlatforms.IScore m_gusScore;
	}

	[System.Serializable]
	public class Leaderboard
	{
		public ESocialProvider					m_eProvider;
        public EScoreSortOrder					m_eScoreOrder					= EScoreSortOrder.k_eHighToLow;
        public EScoreFormatType 				m_eScoreFormat;
        public bool								m_bHasExpiryDate;
        public DateTime							m_expiryDate;
	    public string 							m_sScoreType;
        public UnityEngine.SocialPlatforms.UserScope 		m_userScope 				= UnityEngine.SocialPlatforms.UserScope.FriendsOnly;
        public UnityEngine.SocialPlatforms.TimeScope 		m_timeScope 				= UnityEngine.SocialPlatforms.TimeScope.AllTime;
        public int 								m_nFrom 						= 1;	
        public int 								m_nTo							= 1;
	    public List<Score>						m_scores;
		[NonSerialized]
		public List<object>						m_fbLeaderboard;
		[NonSerialized]
		public UnityEngine.SocialPlatforms.ILeaderboard m_gusLeaderboard;
	}

	[System.Serializable]
	public class User
	{
		public ESocialProvider					m_eProvider;
		public int								m_nZalnoviaUserID;
		public string							m_sName;
		public ESocialUserGender				m_eGender;
		public string							m_sLocale;
		public int								m_nAgeRangeMin					= 0;
		public int								m_nAgeRangeMax					= 200;
		public string							m_sBirthday;
		public string							m_sEmail;
		[NonSerialized]
		public Dictionary<string, object>		m_fbUserHash;
		[NonSerialized]
		public WWW								m_fbWWWProfilePicture;
		[NonSerialized]
		public Texture2D						m_fbProfilePicture;
		[NonSerialized]
		public UnityEngine.SocialPlatforms.IUserProfile m_gusUserProfile;
		[NonSerialized]
		public bool								m_bGPGSIsWaitingForImage;

		// Cached uniform interface to user's profile picture, which may not be available back from the social network until some seconds after logging in.
		public Texture2D ProfilePicture
		{
			get
			{
				if ((m_eProvider & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook && this.m_fbProfilePicture != null)
				{
					return this.m_fbProfilePicture;
				}
				if ((m_eProvider & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices && m_gusUserProfile.image != null)
				{
					return m_gusUserProfile.image;
				}
				return ZalnoviaSingleton<ZalnoviaSocial>.Get.m_defaultProfilePicture;
			}
		}

		public string SocialId(ESocialProvider eProviders = ESocialProvider.k_eAll)
		{
			eProviders &= m_eProvider;
			if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
			{
				return FacebookID;
			}
			if ((m_eProvider & ESocialProvider.k_eGameCenter) == ESocialProvider.k_eGameCenter)
			{
				return GameCenterID;
			}
			if ((m_eProvider & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
			{
				return GooglePlayID;
			}
			return null;
		}

		public string FacebookID
		{
			get
			{
				if (m_fbUserHash != null)
				{
					return m_fbUserHash["id"] as string;
				}
				return null;
			}
		}
		
		public string GameCenterID
		{
			get
			{
				return null;
			}
		}
		public string GooglePlayID
		{
			get
			{
				if (m_gusUserProfile != null)
				{
					return m_gusUserProfile.id;
				}
				return null;
			}
		}
		public string AmazonID
		{
			get
			{
				return null;
			}
		}
	}

	[System.Serializable]
	public class GetSocialUIOverride
	{
		public GetSocialUIElement m_element;
		public Color           m_color;
		public string          m_font;
		public Color           m_fontColor;
		public bool            m_useBackColorWithFont = false;
	}

	public enum GetSocialUIElement
	{
		Window                      = 0,
		Modal                       = 1,
		Header                      = 2,
		TitleMarginTop              = 3,
		BackButtonMarginLeft        = 4,
		BackButtonMarginTop         = 5,
		BackButtonNormal            = 6,
		BackButtonPressed           = 7,
		CloseButtonMarginTop        = 8,
		CloseButtonMarginRight      = 9,
		CloseButtonNormal           = 10,
		CloseButtonPressed          = 11,
		Content                     = 12,
		ContentMarginLeft           = 13,
		ContentMarginTop            = 14,
		ContentMarginRight          = 15,
		ContentMarginBottom         = 16,
		EntityName                  = 17,
		Timestamp                   = 18,
		Badge                       = 19,
		Link                        = 20,
		CallToAction                = 21,
		MyChatNormal                = 22,
		MyChatPressed               = 23,
		TheirChatNormal             = 24,
		TheirChatPressed            = 25,
		PlaceholderTitle            = 26,
		PlaceholderContent          = 27,
		Overscroll                  = 28,
		InputField                  = 29,
		Hint                        = 30,
		Tooltip                     = 31,
		CallToActionTextYOffsetNormal = 32,
		CallToActionTextYOffsetPressed = 33,
		AvatarBorderSize            = 34,
		AvatarBorderColor           = 35,
		AvatarRadius                = 36,
		LikeNormal                  = 37,
		LikeSelected                = 38,
		Divider                     = 39,
		Float                       = 40,
		InputFieldBorderSize        = 41,
		InputFieldBorderColor       = 42,
		InputFieldRadius            = 43,
		PostButtonNormal            = 44,
		PostButtonPressed           = 45,
		LoadMoreButtonNormal        = 46,
		LoadMoreButtonPressed       = 47,
		InviteFriendsButtonNormal   = 48,
		InviteFriendsButtonPressed  = 49,
		StartChatButtonNormal       = 50,
		StartChatButtonPressed      = 51,
		SegmentedControlBorderSize  = 52,
		SegmentedControlBorderColor = 53,
		SegmentedControlRadius      = 54,
		SegmentNormal               = 55,
		SegmentSelected             = 56,
		LoadingIndicator            = 57,
		NotificationIconComment     = 58,
		NotificationIconLike        = 59,
		PlaceholderNetwork          = 60,
		PlaceholderActivity         = 61,
		PlaceholderChat             = 62,
		DefaultAvatar               = 63,
		DefaultInviteProvider       = 64,
		ListItemOdd                 = 65,
		ListItemEven                = 66,
		ListItemRead                = 67,
		ListItemUnread              = 68,
		ActivityCallToAction        = 69,
		ActivityCallToActionButtonNormal = 70,
		ActivityCallToActionButtonPressed = 71,
		GameBadge                   = 72,
		ActivityImageRatio          = 73,
		PlaceholderActivityImage    = 74,
		ImagePlaceholder            = 75,
		ButtonCloseImageOverlay     = 76,
		NotificationIconFollow      = 77,
		ButtonFacebook              = 78,
		ButtonCloseFacebookInvite   = 79,
		CameraIconEditText          = 80,
		CloseImage                  = 81,
		AddParticipantDisabled      = 82,
		AddParticipantUnchecked     = 83,
		AddParticipantChecked       = 84,
		AddParticipants             = 85,
		UserIcon                    = 86,
		PasswordIcon                = 87,
		EmailIcon                   = 88,
		TickIcon                    = 89,
		ErrorIcon                   = 90,
		FollowedIcon                = 91,
		FollowIcon                  = 92,
		PlaceholderChatGroupAvatar  = 93,
		ProfileFollow               = 94,
		ProfileFollowing            = 95,
		ProfileUpload               = 96,
		ProfileStartChat            = 97,
		ImageChooserCamera          = 98,
		ImageChooserScreenshot      = 99,
		ImageChooserPlaceholder     = 100,
		TakePictureChangeCamera     = 101,
		IconInviteFriendsColored    = 102,
		IconInviteFriendsWhite      = 103,
	}
	#endregion
	
	// ======================================================
	// Member Variables
	// ======================================================
	#region Member Variables

	private static string[]					EmptyStringArray = new string[0];

	#region Facebook Member Variables
	public string							m_sFacebookAppKey						= "YOUR_FACEBOOK_APP_ID";
	public List<string>						m_sFacebookBasicPermissions				= new List<string>() { "public_profile" };
	public List<string> 					m_sFacebookPublishPermissions			= new List<string>() {  };
	public bool								m_bFacebookDownloadUserPictures			= true;
	public int								m_sFacebookUserPictureWidth				= 128;
	public int								m_sFacebookUserPictureHeight			= 128;
	public string							m_sFacebookTestUserId       			= "YOUR_FACEBOOK_TEST_USER_ID";
	[Header("Facebook")]
	public bool								m_bFacebookLogging						= false;
	private bool							m_bFBUserMeDataRequested				= false;
	private string							m_sFBPlayerUserID;
	private List<object>					m_fbPlayerFriends;
	#endregion
	
	#region Google Play Game Services Member Variables
	[Header("GooglePlayGameServices")]
	public bool								m_bGooglePlayGameServicesActive			= true;
	public string							m_sGPGServicesID						= string.Empty;
	public string							m_sGPGServerClientId					= string.Empty;
	public bool								m_bGPGSDownloadProfilePictures			= true;
	public bool								m_bGPGSHiResProfilePictures				= true;
	public bool								m_bGPGSLogging							= true;
	[SerializeField]
	public List<GooglePlayGamesItem>		m_GPGAchievementIds						= new List<GooglePlayGamesItem>();
	[SerializeField]
	public List<GooglePlayGamesItem>		m_GPGLeaderboardIds						= new List<GooglePlayGamesItem>();
	private Dictionary<string, string>      m_GPGAchievementsMap;
	private Dictionary<string, string>      m_GPGLeaderboardMap;
	private string							m_sGPGSAuthCode;
	public string[]							m_sGPGSAuthScopes = new string[] { "openid", "profile", "https://www.googleapis.com/auth/games" };
	#endregion
	
	[Header("General")]
	public bool								m_bFacebookActive						= true;
	public bool								m_bTwitterActive						= true;
	public bool								m_bGameCenterActive						= true;
	public bool								m_bGameCircleActive						= true;
	public bool								m_bShareActive							= true;
	public bool								m_bGetSocialActive						= true;
	public bool								m_bAmazonActive							= true;
	private ESocialProvider					m_eProvidersActive						= ESocialProvider.k_eAll;
	public bool								m_bAutoInit								= true;
	private string							m_sPlayerAlias							= k_sDefaultPlayerAlias;
	private const string 					k_sLeaderboardAuthenticationKey			= "leaderboard";
	private const bool 						k_bIsLeaderboardRequestSocial			= true; // False = friends that have logged in with this app.
	private const bool 						k_bUsePersonalWindowOnLeaderboardRequest = true;

	[NonSerialized] 
	public static	Action<ESocialProvider>	NetworkLogInSuccess;
	[NonSerialized] 
	public static Action<ESocialProvider>	NetworkLogInFail;
	[NonSerialized] 
	public static Action<ESocialProvider>	NetworkLogOut;
	public bool								m_bGCLoadLargeProfilePictures;

	private User							m_playerUser;
	private string							m_sLastError;
	
	[Header("Apple/GameCenter")]
	public string							m_sAppStoreId							= string.Empty;

	[Header("Twitter")]
	public string							m_sTwitterAppKey						= "YOUR_TWITTER_APP_KEY";
	public string							m_sTwitterAppSecret						= "YOUR_TWITTER_APP_SECRET";

	#region Achievements Member Variables
	private bool							m_bUseAchievements;
	private bool							m_bAchievementsAvailable;
	private int								m_nAchievementServicesInUse;

	#endregion
	
	[Header("GetSocial")]
	[SerializeField] private string                  m_sGetSocialAPIKey;
	[SerializeField] private GetSocialUIOverride[]   m_getSocialUiOverrides;
	private string[]						m_currentPostTags;			// The current set of GetSocial tags active for next post.
	
	#region Leaderboards Member Variables
	[NonSerialized]
	public Action<ESocialProvider>			NewLeaderboardData;

	[Header("Leaderboards")]
	public bool								m_bLeaderboardLogging					= false;
	public int								m_nDefaultScoreFromIndex				= 1;
	public int								m_nDefaultScoreToIndex					= 100;
	public int								m_nDefaultScoreTimeDays					= 0;
	private const float 					k_fLeaderboardMetadataPollTimer			= 1.0f;
	private const int 						k_nLeaderboardScoresRequestStartIndex	= 0;
	private const int						k_nLeaderboardScoresRequestIndex		= 2; // if this is zero then we will used ranged leaderboards rather than the [x player, y friends] leaderboards.

	private Dictionary<string, Leaderboard>	m_leaderboards;
	private List<string>					m_leaderboardNames;
	private bool							m_bUseLeaderboards;
	private bool							m_bLeaderboardsAvailable;
	private int								m_nLeaderboardServicesInUse;
	#endregion

	#region Posting Member Variables
	private const string					k_sScreenShotFilename					= "PostScreenshot.png";
	private const int 						k_nTwitterMaxPostImageFileSize			= (2 * 1024 * 1024);	// 2MB

	[NonSerialized]
	public Action<ESocialProvider, string>	PostSuccessResponse;
	[NonSerialized]
	public Action<ESocialProvider>			PostSuccess;
	[NonSerialized]
	public Action<ESocialProvider>			PostFail;

	[Header("Posting")]
	public string							m_sPostAppURL							= "https://appstore.com/<appname>";
	private bool							m_dialogVisible							= false;
	#endregion

	#region Internal Users Member Variables
	[NonSerialized] 
	public static Action<ESocialProvider>	NewUserData;
	
	[NonSerialized]
	public static Action<User>				ProfilePictureLoaded;

	[Header("Users")]
	public Texture2D						m_defaultProfilePicture							= null;

	private List<User>						m_users;
	private int								m_nNextZalnoviaUserID;
	#endregion
	#endregion

	// ======================================================
	// Properties
	// ======================================================
	#region Properties

	#region Facebook Properties
	public string FBLocalUserID
	{
		get { return m_sFBPlayerUserID; }
	}

	private int FBNumFriends
	{
		get { return m_fbPlayerFriends == null ? -1 : m_fbPlayerFriends.Count; }
	}
	#endregion

	#region Google Play Game Services Porperties
	public string GPGSAuthCode
	{
		get { return m_sGPGSAuthCode; }
	}
	#endregion

	#region General Properties
	public string LastError
	{
		get { return m_sLastError; }
	}
	#endregion

	#region Achievements Properties
	public bool								UseAchievements
	{
		get {return m_bUseAchievements; }
	}
	
	public bool								AchievementsAvailable
	{
		get {return m_bAchievementsAvailable; }
	}
	#endregion
	
	#region Leaderboards Properties
	public bool 							UseLeaderboards 
	{
		get {return m_bUseLeaderboards; }
	}

	public bool 							LeaderboardsAvailable
	{
		get {return m_bLeaderboardsAvailable; }
	}
	#endregion

	#region Posting Properties
	public string[]							CurrentPostTags
	{
		get { return m_currentPostTags; }
		set { m_currentPostTags = value; }
	}
	#endregion

	#region Users Properties
	public List<User>						Users
	{
		get { return m_users; }
	}
	
	public User								PlayerUser
	{
		get
		{
			return m_playerUser;
		}
		set
		{
			m_playerUser = value;
		}
	}
	#endregion

	#endregion
	
	// ======================================================
	// Methods
	// ======================================================
	#region Methods

	#region Unity Methods
	private void Awake()
	{
		m_eProvidersActive		= ESocialProvider.k_eNone;
		if (m_bFacebookActive)					m_eProvidersActive |= ESocialProvider.k_eFacebook;
		if (m_bShareActive)						m_eProvidersActive |= ESocialProvider.k_eShare;
		if (m_bGooglePlayGameServicesActive)	m_eProvidersActive |= ESocialProvider.k_eGooglePlayGameServices;

		ZalnoviaCore.Log("ZalnoviaSocial: providers active = " + (int)m_eProvidersActive);

		if (m_bAutoInit)
		{
			Init();
		}
		
		#region Users
		Awake_Users();
		#endregion
		
		#region Achievements
		Awake_Achievements();
		#endregion
		
		#region Leaderboards
		Awake_Leaderboards();
		#endregion
		
		#region Posting	
		Awake_Posting();
		#endregion
	}

	public void Init()
	{
		ZalnoviaCore.Log("ZalnoviaSocial: Init");

		#region Facebook
		FBAwake();

		#endregion
		
		#region Google Play Game Services
		Awake_GPGS();
		#endregion

		#region Users
		Awake_Users();
		#endregion
		
		#region Achievements
		Awake_Achievements();
		#endregion
		
		#region Leaderboards
			Awake_Leaderboards();
		#endregion
		
		#region Posting	
		Awake_Posting();
		#endregion
		}
	
	private void OnDestroy()
	{
		#region Facebook
		FBOnDestroy();
		#endregion
		
		#region Google Play Game Services
		if ((m_eProvidersActive & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
			{
			OnDestroy_GPGS();
			}
		#endregion
		
		#region Posting
		OnDestroy_Posting();
		#endregion
		
		#region Achievements
		OnDestroy_Achievements();
		#endregion
		
		#region Leaderboards
		OnDestroy_Leaderboards();
		#endregion

		#region Users
		OnDestroy_Users();
		#endregion
	}

	private void Update()
	{
		Update_Users();
	}

	private void OnApplicationPause(bool paused)
	{
		#region Posting
		OnApplicationPause_Posting(paused);
		#endregion

		#region Facebook
		OnApplicationPause_Facebook_FB(paused);
		#endregion
	}

	#endregion
	
	#region General Methods

	public bool IsAvailable(ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		ESocialProvider socialProvidersAvailabled	= eProviders & m_eProvidersActive;
		return (socialProvidersAvailabled == eProviders);
	}

	// IsLoggedIn() will return true only if all the providers specified are available and logged-in.
	public bool IsLoggedIn(ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		ESocialProvider eProvidersAvailabled		= eProviders;
		ESocialProvider eProvidersLoggedIn			= ESocialProvider.k_eNone;
		
		eProviders &= m_eProvidersActive;

		#region Facebook
		if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook && FBIsLoggedIn())
		{
			eProvidersLoggedIn |= ESocialProvider.k_eFacebook;
		}
		#endregion
		#region Google Play Game Services
		if ((eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices && IsLoggedIn_GPGS())
		{
			eProvidersLoggedIn |= ESocialProvider.k_eGooglePlayGameServices;
		}
		#endregion
		// Only returned true if the user appointed to report scores...
		eProvidersLoggedIn &= PlayerUser.m_eProvider;
		return (eProvidersLoggedIn == eProvidersAvailabled);
	}

	public void LogIn(ESocialProvider eProviders = ESocialProvider.k_eAll, bool bSilentLogInOnly = false)
	{
		eProviders &= m_eProvidersActive;
		
		#region Game Center
		if ((eProviders & ESocialProvider.k_eGameCenter) == ESocialProvider.k_eGameCenter)
		{
		}
		#endregion
		
		#region Facebook
		if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			#region Facebook
			FBLogIn();
			#endregion
		}
		#endregion
		#region Google Play Game Services
		if ((eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices && (m_eProvidersActive & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
		{
			if (IsLoggedIn_GPGS())
			{
				OnAuthenticate_GPGS(true);
			}
			else
			{
				LogIn_GPGS(bSilentLogInOnly);
			}
		}
		#endregion
	}

	public void LogOut(ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;
		RemoveScores(eProviders);
		RemoveUsers(eProviders);

		#region Facebook
		if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			#region Facebook
			FBLogOut();
			#endregion
		}
		#endregion
		#region Google Play Game Services
		if ((eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
		{
			LogOut_GPGS();
		}
		#endregion
	}

	public string PlayerAlias
	{
		get {
			return (string.IsNullOrEmpty(m_sPlayerAlias) ? k_sDefaultPlayerAlias : m_sPlayerAlias);
		}
	}

	public int NumFriends(ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;

		if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			return FBNumFriends;
		}
		return -1;
	}

	public string AccessToken(ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;

		#region Facebook
		if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			#region Facebook
			return FBAccessToken;
			#endregion
		}
		#endregion
		#region Google Play Game Services
		if ((eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
		{
			return GPGSAuthCode;
		}
		#endregion
		return null;
	}

	public void AskForReview()
	{
	}
	
	public void OpenReviewPage()
	{
		#region Google Play Game Services
#if UNITY_ANDROID && !UNITY_EDITOR
		Prime31.EtceteraAndroid.openReviewPageInPlayStore(false);
#endif
		#endregion
	}
	
	public void GameCenterGenerateIdentitySignature(Action<bool, string, long, string, string> completionHandler)
	{
		#region Game Center
		if (completionHandler != null)
		{
			completionHandler(false, null, 0, null, null);
		}
		#endregion
	}
	
	public string ServerAuthCode()
	{
		return GPGSAuthCode;
	}
	#endregion
	
	#region Achievements Methods
	private void Awake_Achievements()
	{
		// Count number of services using achievements.
		m_nAchievementServicesInUse = 0;
		if (m_nAchievementServicesInUse > 0)
		{
			m_bUseAchievements = true;
		}
	}
	
	private void OnDestroy_Achievements()
	{
	}

	public void ReportAchievement(string sAchievementName, float fPercentComplete = 100.0f)
	{
		float fExistingProgress					= ZalnoviaPlayerPrefs.GetInt(sAchievementName);
		if (fPercentComplete > fExistingProgress)
		{
			ZalnoviaPlayerPrefs.SetInt(sAchievementName, (int)fPercentComplete);
			
			ZalnoviaCore.DebugLog("ZalnoviaSocial[ReportAchievement] - " + sAchievementName);
			#region Google Play Game Services
			if ((m_eProvidersActive & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
			{
				ReportAchievement_GPGS(sAchievementName, fPercentComplete);
			}
			#endregion
		}
	}
	
	public void SyncAchievement(string sAchievementName)
	{
		float fExistingProgress					= ZalnoviaPlayerPrefs.GetInt(sAchievementName);
		if (fExistingProgress > 0)
		{
			ZalnoviaCore.DebugLog("ZalnoviaSocial[SyncAchievement] - " + sAchievementName);
		}
	}

	public void ShowNativeAchievementsUI(ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		ZalnoviaCore.Log ("ZalnoviaSocial: Show Native Achievements UI");
		#region Google Play Game Services
		eProviders &= m_eProvidersActive;
		if ((eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
		{
			ShowNativeAchievementsUI_GPGS();
			return;
		}
		#endregion
	}
	
	public bool SupportsAchievementEnumeration()
	{
		#region Google Play Game Services
		if ((m_eProvidersActive & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
		{
			return true;
		}
		#endregion
		return false;
	}
	
	public string[] GetAchievementNames()
	{
		#region Google Play Game Services
		if ((m_eProvidersActive & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
		{
			return GetAchievementIds_GPGS();
		}
		#endregion
		return EmptyStringArray;
	}
	
	public float GetAchievementCompletion(string achievementName)
	{
		return 0.0f;
	}
	
	public void WipeLocalAchievementCache()
	{
		if (SupportsAchievementEnumeration())
		{
			string[] asKeys							= GetAchievementNames();
			foreach (string sKey in asKeys)
			{
				ZalnoviaPlayerPrefs.DeleteKey(sKey);
			}
		}
	}
	#endregion

	// ======================================================
	// Methods
	// ======================================================
	#region Methods
	public void ShowActivityView()
	{
		
	}
	
	public void ShowTaggedActivityView(string propGroup, string propTag)
	{
		
	}
	
	public void ShowNotificationView()
	{
		
	}
	
	public void ShowChatView(string sRoomName = null)
	{
	}
	
	public void ShowInviteView()
	{
	}
	
	public int UnreadNotificationCount
	{
		get { return 0; }
	}
	
	public int UnreadConversationCount
	{
		get { return 0; }
	}
	
	public int TotalNotificationCount
	{
		get { return 0; }
	}
	#endregion

	#region Leaderboards Methods
	private void Awake_Leaderboards()
	{
		m_nLeaderboardServicesInUse					= 0;
		m_leaderboards								= new Dictionary<string, Leaderboard>();
		m_leaderboardNames							= new List<string>();

		NewUserData									+= MergeUserScores;

		if (m_nLeaderboardServicesInUse > 0)
		{
			m_bUseLeaderboards						= true;
		}
	}

	private void OnDestroy_Leaderboards()
	{
		NewUserData									-= MergeUserScores;
	}

	public bool AddLeaderboard(string sLeaderboardName, UnityEngine.SocialPlatforms.UserScope userScope = UnityEngine.SocialPlatforms.UserScope.FriendsOnly, UnityEngine.SocialPlatforms.TimeScope timeScope = UnityEngine.SocialPlatforms.TimeScope.AllTime, int nFrom = 1, int nTo = 1, EScoreFormatType eScoreFormat = EScoreFormatType.k_eInteger, EScoreSortOrder eScoreOrder = EScoreSortOrder.k_eHighToLow, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;

		if (string.IsNullOrEmpty(sLeaderboardName))
		{
			ZalnoviaCore.LogWarning("ZalnoviaSocial.AddLeaderboard: leaderboard has a null or empty name!");
			return false;
		}

		Leaderboard lb = null;
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			lb										= new Leaderboard();
			m_leaderboards.Add(sLeaderboardName, lb);
			m_leaderboardNames.Add(sLeaderboardName);
			lb.m_eProvider							= eProviders;
			lb.m_eScoreFormat						= eScoreFormat;
			lb.m_eScoreOrder						= eScoreOrder;
			lb.m_userScope							= userScope;
			lb.m_timeScope							= timeScope;
			lb.m_nFrom								= nFrom;
			lb.m_nTo								= nTo;
			lb.m_scores								= new List<Score>();

			SyncScore(sLeaderboardName, ESocialProvider.k_eNone);
		}
		else
		{
			lb										= m_leaderboards[sLeaderboardName];
			lb.m_eProvider							|= eProviders;
		}

		#region Facebook
		if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			// See https://developers.facebook.com/docs/games/services/leaderboards/#current_limitations
			for (int nIndex = 0; nIndex < m_leaderboardNames.Count - 1; ++nIndex)
			{
				Leaderboard lbOther					= m_leaderboards[m_leaderboardNames[nIndex]];
				if ((lbOther.m_eProvider & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
				{
					ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: ERROR attempting to add more than one Facebook leaderboard. Facebook only supports one leaderboard. Disabling Facebook support for: " + sLeaderboardName);
					lb.m_eProvider					&= ~ESocialProvider.k_eFacebook;
					break;
				}
			}
		}
		#endregion
		#region Google Play Game Services
		if ((eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
		{
			AddLeaderboard_GPGS(sLeaderboardName, lb);
		}
		#endregion
		if (m_bLeaderboardLogging)							ZalnoviaCore.Log("ZalnoviaSocial[Leaderboards]: Added leaderboard '" + sLeaderboardName + "'.");
		return true;
	}
	
	public void SetLeaderboardExpiryDate(string sLeaderboardName, DateTime expiryDate)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return;
		}
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		leaderboard.m_bHasExpiryDate				= true;
		leaderboard.m_expiryDate					= expiryDate;
	}
	
	public bool GetLeaderboardExpiryDate(string sLeaderboardName, out DateTime outExpiryDate)
	{
		if (m_leaderboards.ContainsKey(sLeaderboardName))
		{
			Leaderboard leaderboard		= m_leaderboards[sLeaderboardName];
			if (leaderboard.m_bHasExpiryDate)
			{
				outExpiryDate			= leaderboard.m_expiryDate;
				return true;
			}
		}
		outExpiryDate		= DateTime.Now;
		return false;
	}
	
	public bool HasLeaderboardExpired(string sLeaderboardName)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return false;
		}
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		if (leaderboard.m_bHasExpiryDate && (DateTime.Now > leaderboard.m_expiryDate))
		{
			return true;
		}
		return false;
	}
	
	public void SetLeaderboardScoreType(string sLeaderboardName, string sScoreType)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return;
		}
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		leaderboard.m_sScoreType					= sScoreType;
	}
	
	public string GetLeaderboardScoreType(string sLeaderboardName)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return null;
		}
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		return leaderboard.m_sScoreType;
	}
	
	// Attempt to report a score against a particular leaderboard.
	public void ReportScore(string sLeaderboardName, long nScore, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			ZalnoviaCore.Log("ZalnoviaSocial[Leaderboards] - Leaderboard '" + sLeaderboardName + "' not found!");
			return;
		}
		Leaderboard leaderboard											= m_leaderboards[sLeaderboardName];
		if (HasLeaderboardExpired(sLeaderboardName))
		{
			ZalnoviaCore.Log("ZalnoviaSocial[Leaderboards] - Leaderboard '" + sLeaderboardName + "' has expired!");
			return;
		}

		#region Facebook
		// Facebook doesnt do Today/ThisWeek leaderboard scores so we need to store them ourselves.
		if ((leaderboard.m_eProvider & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			if (leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.ThisWeek || leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.Today)
			{
				StoreLocalTimeScopeScore(sLeaderboardName, nScore);
			}
		}
		#endregion
		// Store locally throwing away worse scores...
		string sOldScore				= ZalnoviaPlayerPrefs.GetString(sLeaderboardName, null);
		long nOldScore					= (string.IsNullOrEmpty(sOldScore) ? -1 : long.Parse(sOldScore));
		if (nOldScore != -1)
		{
			if ((leaderboard.m_eScoreOrder == EScoreSortOrder.k_eLowToHigh && nOldScore <= nScore) ||
				(leaderboard.m_eScoreOrder == EScoreSortOrder.k_eHighToLow && nOldScore >= nScore))
			{
				return;
			}
		}
		ZalnoviaPlayerPrefs.SetString(sLeaderboardName, nScore.ToString());

		// Insert local score into local score list.
		if (m_playerUser != null)
		{
			InsertScore(sLeaderboardName, nScore, m_playerUser.m_nZalnoviaUserID);
		}

		// Post scores upto for each social provider...
		PostScore(sLeaderboardName, nScore, eProviders);

		if (m_bLeaderboardLogging)							ZalnoviaCore.Log("ZalnoviaSocial[Leaderboards]: ReportScore - " + nScore.ToString ());
	}

	public void SyncScore(string sLeaderboardName, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return;
		}
		
		// Ignore scores for leaderboards that have expired.
		if (HasLeaderboardExpired(sLeaderboardName))
		{
			return;
		}
		
		Leaderboard leaderboard											= m_leaderboards[sLeaderboardName];
		
		#region Facebook
		// Facebook doesnt do Today/ThisWeek leaderboard scores so we need to recall them ourselves from a local cache.
		if ((leaderboard.m_eProvider & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			if (leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.ThisWeek || leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.Today)
			{
				// replace local score in score list ...
				long nSmallestTimeScopeScore	= RetrieveLocalTimeScopeScore(sLeaderboardName);
				if (nSmallestTimeScopeScore == -1 && m_playerUser != null)
				{
					RemoveScore(sLeaderboardName, m_playerUser.m_nZalnoviaUserID);
				}
			}
		}
		#endregion
		
		// Get local high score, throwing away worse scores...
		string sOldScore				= ZalnoviaPlayerPrefs.GetString(sLeaderboardName, null);
		long nOldScore					= (string.IsNullOrEmpty(sOldScore) ? -1 : long.Parse(sOldScore));
		if (nOldScore != -1)
		{
			// Insert local score into local score list.
			if (m_playerUser != null)
			{
				InsertScore(sLeaderboardName, nOldScore, m_playerUser.m_nZalnoviaUserID);
			}
			// Synchronise the local score with the whole world.
			// Only report score if any social platform is logged in as a player.
			PostScore(sLeaderboardName, nOldScore, eProviders);
		}
	}

	public void RequestScores(ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;
		if (m_leaderboardNames.Count == 0)
		{
			ZalnoviaCore.Log("ZalnoviaSocial: No Leaderboards when requesting scores.");
			return;
		}

		// After this first try to sync the local score with the whole world (see above code).
		for (int nIndex = 0; nIndex != m_leaderboardNames.Count; ++nIndex)
		{
			SyncScore(m_leaderboardNames[nIndex], eProviders);
		}

		// Request the latest scores...
		#region Facebook
		if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			// Facebook only supports one leaderboard so find it...
			int nMaxScoresToRetrieve						= m_nDefaultScoreToIndex;	// We only allow a single default setting, FB requires us to explicitly say a single limit here.
			for (int nIndex = 0; nIndex != m_leaderboardNames.Count; ++nIndex)
			{
				Leaderboard leaderboardDefault				= m_leaderboards[m_leaderboardNames[nIndex]];
				if ((leaderboardDefault.m_eProvider & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook && !HasLeaderboardExpired(m_leaderboardNames[nIndex]))
				{
					nMaxScoresToRetrieve					= leaderboardDefault.m_nTo;
					break;
				}
			}
			FBGetScores(nMaxScoresToRetrieve, FBRetrieveScoresDidLoad);
		}
		#endregion
	}

	public void RequestScores(string sLeaderboardName, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			ZalnoviaCore.Log("ZalnoviaSocial[GooglePlayGameServices] - No Leaderboards containing the key '" + sLeaderboardName + "' requesting scores.");
			return;
		}

		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		eProviders &= m_eProvidersActive & leaderboard.m_eProvider;
	}

	public int GetNumScores(string sLeaderboardName)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return 0;
		}
		
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		return leaderboard.m_scores.Count;
	}
	
	public long GetScore(string sLeaderboardName, int nIndex)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return -1;
		}
		
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		if (nIndex < 0 || nIndex >= leaderboard.m_scores.Count)
		{
			return -1;
		}
		
		return leaderboard.m_scores[nIndex].m_nValue;
	}

	public string GetFormattedScore(string sLeaderboardName, int nIndex)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return string.Empty;
		}
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		if (nIndex < 0 || nIndex >= leaderboard.m_scores.Count)
		{
			return string.Empty;
		}

		long nScore					= leaderboard.m_scores[nIndex].m_nValue;
		string sScore				= string.Empty;
		switch(leaderboard.m_eScoreFormat)
		{
			case EScoreFormatType.k_eInteger:						sScore = nScore.ToString("n0");														break;
			case EScoreFormatType.k_eFixedPoint1DP:					sScore = string.Format("{0}.{1}", nScore/10, nScore%10);							break;
			case EScoreFormatType.k_eFixedPoint2DP:					sScore = string.Format("{0}.{1:00}", nScore/100, nScore%100);							break;
			case EScoreFormatType.k_eFixedPoint3DP:					sScore = string.Format("{0}.{1:000}", nScore/1000, nScore%1000);						break;
			case EScoreFormatType.k_eElapsedTimeMin:				sScore = string.Format("{0}.{1}", nScore/60, nScore%60);							break;
			case EScoreFormatType.k_eElapsedTimeSec:				sScore = string.Format("{0}.{1}.{2}", nScore/3600, (nScore%3600)/60, (nScore%3600)%60);			break;
			case EScoreFormatType.k_eElapsedTimeHun:				sScore = string.Format("{0}.{1}.{2}.{3}", nScore/360000, (nScore%360000)/6000, ((nScore%360000)%6000)/100, ((nScore%360000)%6000)%100);	break;
			case EScoreFormatType.k_eMoneyWhole:					sScore = string.Format("{0}", nScore);												break;
			case EScoreFormatType.k_eMoney2DP:						sScore = string.Format("{0}.{1:00}", nScore/100, nScore%100);							break;
			default:												sScore = string.Format("{0}", nScore);												break;
		}
		return sScore;
	}

	public User GetScoreUser(string sLeaderboardName, int nIndex)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return null;
		}
		
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		if (nIndex < 0 || nIndex >= leaderboard.m_scores.Count)
		{
			return null;
		}
		
		return GetUser(leaderboard.m_scores[nIndex].m_nZalnoviaUserID);
	}
	
	public int GetUserScoreIndex(string sLeaderboardName, int nZalnoviaUserID)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return -1;
		}
		
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		for (int nScoreIndex=0; nScoreIndex < leaderboard.m_scores.Count; ++nScoreIndex)
		{
			Score score					= leaderboard.m_scores[nScoreIndex];
			if (score.m_nZalnoviaUserID == nZalnoviaUserID)
			{
				return nScoreIndex;
			}
		}

		return -1;
	}
	
	public int GetPlayerScoreIndex(string sLeaderboardName)
	{
		if (m_playerUser == null)
		{
			return -1;
		}
		return GetUserScoreIndex(sLeaderboardName, m_playerUser.m_nZalnoviaUserID);
	}

	private void PostScore(string sLeaderboardName, long nScore, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		if (m_bLeaderboardLogging)	ZalnoviaCore.Log("ZalnoviaSocial[Leaderboards]: posting score " + nScore + " to " + sLeaderboardName);

		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return;
		}

		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		eProviders &= m_eProvidersActive & leaderboard.m_eProvider;

		#region Facebook
		if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook && m_sFBPlayerUserID != null)
		{
			FBPostScore(m_sFBPlayerUserID, nScore, (bool bDidSucceed) =>
			                 {
				ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Score post " + (bDidSucceed ? "succeeded." : "failed."));
			});
		}
		#endregion
		#region Google Play Game Services
		if ((eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
		{
			PostScore_GPGS(sLeaderboardName, nScore);
		}
		#endregion
	}

	public Score InsertScore(string sLeaderboardName, long nValue, int nZalnoviaUserID, bool bKeepOnlyUsersBestScore = true)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return null;
		}

		Leaderboard leaderboard							= m_leaderboards[sLeaderboardName];
		// Only one score allowed per user - so that we can increase the player's ranking in the leaderboard by posting the same socre multiple times.
		Score newScore									= null;

		if (bKeepOnlyUsersBestScore)
		{
			int nLowerUserScoreIndex					= GetUserScoreIndex(sLeaderboardName, nZalnoviaUserID);
			if (nLowerUserScoreIndex >= 0)
			{
				newScore								= leaderboard.m_scores[nLowerUserScoreIndex];

				// Amend the high score for this user, rather than adding a lower score for the same user...
				if ((leaderboard.m_eScoreOrder == EScoreSortOrder.k_eLowToHigh && newScore.m_nValue <= nValue) ||
					(leaderboard.m_eScoreOrder == EScoreSortOrder.k_eHighToLow && newScore.m_nValue >= nValue))
				{
					return newScore;
				}
				leaderboard.m_scores.Remove(newScore);
				newScore.m_eProvider					 = ESocialProvider.k_eNone;
				newScore.m_fbScore						 = null;
				newScore.m_gusScore						 = null;
			}
		}
		
		if (newScore		== null)
		{
			newScore										 = new Score();
		}
		newScore.m_nValue								 = nValue;
		newScore.m_nZalnoviaUserID							 = nZalnoviaUserID;

		for (int nIndex=0; nIndex < leaderboard.m_scores.Count; ++nIndex)
		{		
			if (leaderboard.m_scores[nIndex].m_nValue == nValue && leaderboard.m_scores[nIndex].m_nZalnoviaUserID == nZalnoviaUserID)
			{
				return leaderboard.m_scores[nIndex];
			}
			
			if ((leaderboard.m_eScoreOrder == EScoreSortOrder.k_eLowToHigh && nValue < leaderboard.m_scores[nIndex].m_nValue) ||
				(leaderboard.m_eScoreOrder == EScoreSortOrder.k_eHighToLow && nValue > leaderboard.m_scores[nIndex].m_nValue))
			{
				if (m_bLeaderboardLogging)	ZalnoviaCore.Log("ZalnoviaSocial[Leaderboards]: Inserting score " + newScore.m_nValue + " by user " + GetUser(nZalnoviaUserID).m_sName);

				leaderboard.m_scores.Insert(nIndex, newScore);
				return newScore;
			}
		}
		
		if (m_bLeaderboardLogging)	ZalnoviaCore.Log("ZalnoviaSocial[Leaderboards]: Inserting score " + newScore.m_nValue + " by user " + GetUser(nZalnoviaUserID).m_sName);

		leaderboard.m_scores.Add(newScore);
		return newScore;
	}
	
	public void ShowNativeLeaderboardUI(string sLeaderboardName = null, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;
		#region Google Play Game Services
		if ((eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
		{
			ShowNativeLeaderboardUI_GPGS(sLeaderboardName);
		}
		#endregion
	}

	private Score RemoveScore(string sLeaderboardName, int nZalnoviaUserID)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return null;
		}
		
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		int nUserScoreIndex				= GetUserScoreIndex(sLeaderboardName, nZalnoviaUserID);
		if (nUserScoreIndex >= 0)
		{
			Score removedScore			= leaderboard.m_scores[nUserScoreIndex];
			leaderboard.m_scores.Remove(removedScore);
			removedScore.m_eProvider	 = ESocialProvider.k_eNone;
			removedScore.m_fbScore		 = null;
			removedScore.m_gusScore		 = null;
			return removedScore;
		}
		return null;
	}

	private void MergeUserScores(ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders						&= m_eProvidersActive;

		for (int nIndex = 0; nIndex != m_leaderboardNames.Count; ++nIndex)
		{
			Leaderboard leaderboard		= m_leaderboards[m_leaderboardNames[nIndex]];

			#region Facebook
			if ((leaderboard.m_eProvider & eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
			{
				FBMergeUserScores(m_leaderboardNames[nIndex]);
			}
			#endregion
		}

		if (NewLeaderboardData != null)
		{
			NewLeaderboardData(eProviders);
		}
	}

	private void RemoveScores(int nZalnoviaUserID)
	{
		for (int nIndex = 0; nIndex != m_leaderboardNames.Count; ++nIndex)
		{
			RemoveScore(m_leaderboardNames[nIndex], nZalnoviaUserID);
		}
	}

	private void RemoveScores(ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders	&= m_eProvidersActive;

		for (int nLeaderboardIndex = 0; nLeaderboardIndex < m_leaderboardNames.Count; ++nLeaderboardIndex)
		{
			Leaderboard leaderboard							= m_leaderboards[m_leaderboardNames[nLeaderboardIndex]];
			if ((leaderboard.m_eProvider & eProviders) != 0)
			{
				LinkedList<Score> scoresToRemove			= new LinkedList<Score>();
				
				for (int nScoreIndex=0; nScoreIndex < leaderboard.m_scores.Count; ++nScoreIndex)
				{
					Score score								= leaderboard.m_scores[nScoreIndex];
					if ((score.m_eProvider & eProviders) != 0)
					{
						#region Facebook
						if ((score.m_eProvider & eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
						{
							score.m_fbScore				= null;
							score.m_eProvider			&= ~ESocialProvider.k_eFacebook;
						}
						#endregion
						#region Google Play Game Services
						if ((score.m_eProvider & eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
						{
							score.m_gusScore			= null;
							score.m_eProvider			&= ~ESocialProvider.k_eGooglePlayGameServices;
						}
						#endregion
						if (score.m_eProvider == ESocialProvider.k_eNone && score.m_nZalnoviaUserID != m_playerUser.m_nZalnoviaUserID)
						{
							scoresToRemove.AddLast(score);
						}
					}
				}
				
				for (LinkedListNode<Score> current = scoresToRemove.First; current != null; current = current.Next)
				{
					leaderboard.m_scores.Remove(current.Value);
				}

				#region Facebook
				if ((leaderboard.m_eProvider & eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
				{
					leaderboard.m_fbLeaderboard			= null;
				}
				#endregion
				#region Google Play Game Services
				if ((leaderboard.m_eProvider & eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
				{
					leaderboard.m_gusLeaderboard		= null;
				}
				#endregion
			}
		}

		if (NewLeaderboardData != null)
		{
			NewLeaderboardData(eProviders);
		}
	}

	///////////////////////////////////////////// Hack to support today and weekly scores in Facebook, which does not support such leaderboards:

	private void StoreLocalTimeScopeScore(string sLeaderboardName, long nScore)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return;
		}
		
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		if (leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.ThisWeek || leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.Today)
		{
			DateTime epochDate				= new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			long nDays						= (long)(DateTime.UtcNow - epochDate).TotalDays;
			string sKey						= sLeaderboardName + "_" + nDays;
			string sDayTotalScore			= ZalnoviaPlayerPrefs.GetString(sKey);
			long nTotalScore				= (sDayTotalScore == null ? -1 : long.Parse(sDayTotalScore));
			
			// Just store the best score.
			if (nTotalScore == -1 || (leaderboard.m_eScoreOrder == EScoreSortOrder.k_eLowToHigh && nScore < nTotalScore) || (leaderboard.m_eScoreOrder == EScoreSortOrder.k_eHighToLow && nScore > nTotalScore))
			{
				// ... for that day of this year.
				ZalnoviaPlayerPrefs.SetString(sKey, nScore.ToString());
			}
		}
	}
	
	private long RetrieveLocalTimeScopeScore(string sLeaderboardName)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return -1;
		}
		
		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		if (leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.ThisWeek)
		{
			DateTime epochDate			= new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			long nDays					= (long)(DateTime.UtcNow - epochDate).TotalDays;

			long nWeekTotalScore		= -1;
			for (int n=0; n < 7; ++n)
			{
				string sKey				= sLeaderboardName + "_" + (nDays - n);
				string sDayTotalScore	= ZalnoviaPlayerPrefs.GetString(sKey);
				long nTotalScore		= (sDayTotalScore == null ? -1 : long.Parse(sDayTotalScore));
				if (nTotalScore != -1)
				{
					if (nWeekTotalScore == -1 || (leaderboard.m_eScoreOrder == EScoreSortOrder.k_eLowToHigh && nTotalScore < nWeekTotalScore) || (leaderboard.m_eScoreOrder == EScoreSortOrder.k_eHighToLow && nTotalScore > nWeekTotalScore))
					{
						nWeekTotalScore	 = nTotalScore;
					}
				}
			}

			for (int n=7; n < 365; ++n)
			{
				string sKey				= sLeaderboardName + "_" + (nDays - n);
				ZalnoviaPlayerPrefs.DeleteKey(sKey);
			}

			// Store in TimeScope.AllTime cache.
			ZalnoviaPlayerPrefs.SetString(sLeaderboardName, nWeekTotalScore.ToString());
			ZalnoviaCore.Log("ZalnoviaSocial[RetrieveLocalTimeScopeScore]: set " + sLeaderboardName + " weekly high score to: " + nWeekTotalScore);

			return nWeekTotalScore;
		}
		else if (leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.Today)
		{
			DateTime epochDate			= new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			long nDays					= (long)(DateTime.UtcNow - epochDate).TotalDays;
			string sKey					= sLeaderboardName + "_" + nDays;
			string sDayTotalScore		= ZalnoviaPlayerPrefs.GetString(sKey);
			long nTodayTotalScore		= (sDayTotalScore == null ? -1 : long.Parse(sDayTotalScore));

			// Store in TimeScope.AllTime cache.
			ZalnoviaPlayerPrefs.SetString(sLeaderboardName, nTodayTotalScore.ToString());
			ZalnoviaCore.Log("ZalnoviaSocial[RetrieveLocalTimeScopeScore]: set " + sLeaderboardName + " daily high score to: " + nTodayTotalScore);

			return nTodayTotalScore;
		}
		else
		{
			string sOldScore			= ZalnoviaPlayerPrefs.GetString(sLeaderboardName);
			long nOldScore				= (sOldScore == null ? -1 : long.Parse(sOldScore));
			
			return nOldScore;
		}
	}

	private bool IsUserScoreOutOfDate(string sLeaderboardName, User user, long nScore)
	{
		if (!m_leaderboards.ContainsKey(sLeaderboardName))
		{
			return false;
		}

		Leaderboard leaderboard			= m_leaderboards[sLeaderboardName];
		if (leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.ThisWeek || leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.Today)
		{
			if (user.m_nZalnoviaUserID == m_playerUser.m_nZalnoviaUserID)
			{
				if (m_bLeaderboardLogging)
				{
					ZalnoviaCore.Log("ZalnoviaSocial[Leaderboards]: throwing away local user's score received from Facebook as it doesnt do weekly or daily leaderboard scores. Using locally cached score instead.");
				}
				return true;
			}
			int nAgeDays				= GetUserScoreAge(sLeaderboardName, user.FacebookID, nScore);
			if ((leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.ThisWeek && nAgeDays > 7) || (leaderboard.m_timeScope == UnityEngine.SocialPlatforms.TimeScope.Today && nAgeDays > 1))
			{
				if (m_bLeaderboardLogging)
				{
					ZalnoviaCore.Log("ZalnoviaSocial[Leaderboards]: throwing away " + user.m_sName + "'s score (" + nScore + ") received from Facebook as it hasn't changed for " + nAgeDays + " days."); 
				}
				return true;
			}
		}
		return false;
	}

	private int GetUserScoreAge(string sLeaderboardName, string sUserID, long nNewScore)
	{
		DateTime epochDate					= new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		long nDays							= (long)(DateTime.UtcNow - epochDate).TotalDays;

		string sKey							= sLeaderboardName + "_" + sUserID;
		string sLastScoreAndDate			= ZalnoviaPlayerPrefs.GetString(sKey);	// Remember it as: <score>_<lastdays>

		if (sLastScoreAndDate != null)
		{
			string[] splits					= sLastScoreAndDate.Split('_');
			if (splits != null && splits.Length == 2)
			{
				long nLastScore				= long.Parse(splits[0]);
				long nLastDays				= long.Parse(splits[1]);
				int nDeltaDays				= (int)(nDays - nLastDays);
				if (nLastScore == nNewScore)
				{
					return nDeltaDays;
				}
			}
		}

		ZalnoviaPlayerPrefs.SetString(sKey, nNewScore.ToString() + "_" + nDays.ToString());
		return 0;
	}
	#endregion
	
	#region Posting Methods

	private void Awake_Posting()
	{
		#region Facebook
		FBAwake_Posting ();
		#endregion
	}

	private void OnDestroy_Posting()
	{
		#region Facebook
		FBOnDestroy_Posting ();
		#endregion
	}

	public bool CanPostWithoutLoggingIn(ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;
		
		#region Facebook
		return false;
		#endregion
	}

	public bool PostScreenShot(string sStatus, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;
		
		ZalnoviaCore.TakeScreenshot(k_sScreenShotFilename, k_nTwitterMaxPostImageFileSize, () =>
		                         {
			Post(sStatus, ZalnoviaCore.GetPictureStorageDirectory() + "/" + k_sScreenShotFilename, eProviders);
		});
		return true;
	}
	
	public bool PostTexture(string sStatus, Texture2D tex, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;
		
		byte[] bytes = tex.EncodeToPNG();
		System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + k_sScreenShotFilename, bytes);
		return Post(sStatus, Application.persistentDataPath + "/" + k_sScreenShotFilename, eProviders);
	}

	public bool Post(string sStatus, string sPathToImage = null, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		ZalnoviaCore.Log("ZalnoviaSocial.Post...");
		bool bDialog							= false;
		eProviders								&= m_eProvidersActive;

		#region Facebook
		if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			// Waits for publish reauthorisation...
			bDialog		 = FBPost(sStatus, sPathToImage);
		}
		#endregion

		#region Share
		if ((eProviders & ESocialProvider.k_eShare) == ESocialProvider.k_eShare)
		{
#if UNITY_ANDROID && !UNITY_EDITOR
			Prime31.EtceteraAndroid.shareWithNativeShareIntent(sStatus, string.Empty, string.Empty, sPathToImage);
			StartCoroutine(WaitForShareDialog());
#endif
		}
		#endregion
		ZalnoviaCore.Log("ZalnoviaSocial.Post bDialog = " + bDialog.ToString());
		return bDialog;
	}

	public bool PostImage(string sStatus, byte[] bytes, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		bool bDialog							= false;
		eProviders								&= m_eProvidersActive;
		ZalnoviaCore.Log("ZalnoviaSocial.PostImage... " + eProviders + "/" + m_eProvidersActive);

		#region Facebook
		if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			// Waits for publish reauthorisation...
			bDialog = FBPost(sStatus);
		}
		#endregion
		
		#region Share
		if ((eProviders & ESocialProvider.k_eShare) == ESocialProvider.k_eShare)
		{
#if UNITY_ANDROID && !UNITY_EDITOR
			string sPathToScreenShot				= ZalnoviaCore.GetPictureStorageDirectory() + "/" + k_sScreenShotFilename;
			System.IO.File.WriteAllBytes(sPathToScreenShot, bytes);
			
			Prime31.EtceteraAndroid.shareWithNativeShareIntent(sStatus, string.Empty, string.Empty, sPathToScreenShot);
			StartCoroutine(WaitForShareDialog());
#endif
		}
		#endregion
		ZalnoviaCore.Log("ZalnoviaSocial.Post bDialog = " + bDialog.ToString());
		return bDialog;
	}

	// Post a data request to the user's companion social network...
	public bool SendRequest(string sMessage, string sTitle = null, EAudienceFilter eFilter = EAudienceFilter.k_eAll, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		bool bDialog							= false;
		eProviders								&= m_eProvidersActive;
		
		#region Facebook
		if ((eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			// Waits for publish reauthorisation...
			bDialog		 = FBSendRequest(sMessage, sTitle, eFilter);
		}
		#endregion
		return bDialog;
	}

	private void OnApplicationPause_Posting(bool paused)
	{
		// This assumes the first pause is application performing posting and second pause is application resuming - this should be ok, if its a native dialog then its immediate.
		m_dialogVisible		= !paused;
	}

	private IEnumerator WaitForShareDialog()
	{
		DateTime timeout					= DateTime.Now + TimeSpan.FromSeconds(5.0);
		while(!m_dialogVisible)
		{
			if (DateTime.Now > timeout)
			{
				ZalnoviaCore.Log("ZalnoviaSocial_Posting.WaitForShareDialog: Timed out waiting for share dialog to appear.");
				if (PostFail != null)
				{
					PostFail(ESocialProvider.k_eShare);
				}
				yield break;
			}
			yield return null;
		}

		while(!m_dialogVisible)
		{
			yield return null;
		}

		if (PostSuccess != null)
		{
			PostSuccess(ESocialProvider.k_eShare);
		}
	}
	#endregion
	
	#region Internal Users Methods
	private void Awake_Users()
	{
		m_users							= new List<User>();
		m_playerUser					= GetAddUser(k_sDefaultPlayerAlias);

		if (m_defaultProfilePicture == null)
		{
			m_defaultProfilePicture		= Resources.Load("defaultuser") as Texture2D;
		}
	}

	private void OnDestroy_Users()
	{
		m_defaultProfilePicture			= null;
	}

	private void Update_Users()
	{
		ESocialProvider eProvidersChanged				= ESocialProvider.k_eNone;
		for (int nIndex = 0; nIndex < m_users.Count; nIndex++)
		{
			#region Facebook
			if ((m_eProvidersActive & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook && m_users[nIndex].m_fbWWWProfilePicture != null && m_users[nIndex].m_fbWWWProfilePicture.isDone)
			{
				m_users[nIndex].m_fbProfilePicture		= m_users[nIndex].m_fbWWWProfilePicture.texture;
				m_users[nIndex].m_fbWWWProfilePicture	= null;
				eProvidersChanged						|= ESocialProvider.k_eFacebook;

				if (m_users[nIndex].m_fbProfilePicture != null)
				{
					if (m_bFacebookLogging)			ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Profile picture received for user: " + m_users[nIndex].m_sName);
					if (ProfilePictureLoaded != null)
					{
						ProfilePictureLoaded(m_users[nIndex]);
					}
				}
			}
			#endregion
			#region Google Play Game Services
			if ((m_eProvidersActive & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices && m_users[nIndex].m_gusUserProfile != null && m_users[nIndex].m_bGPGSIsWaitingForImage && m_users[nIndex].m_gusUserProfile.image != null)
			{
				m_users[nIndex].m_bGPGSIsWaitingForImage= false;
				eProvidersChanged						|= ESocialProvider.k_eGooglePlayGameServices;
				
				if (m_bGPGSLogging)						ZalnoviaCore.Log("ZalnoviaSocial[GPGS]: Profile picture received for user: " + m_users[nIndex].m_sName);
				if (ProfilePictureLoaded != null)
				{
					ProfilePictureLoaded(m_users[nIndex]);
				}
			}
			#endregion
		}
		
		if (eProvidersChanged != ESocialProvider.k_eNone && NewUserData != null)
		{
			NewUserData(eProvidersChanged);
		}
	}
	
	public string GetUserSocialId(User user, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		if (user == null)
		{
			return null;
		}
		
		eProviders &= m_eProvidersActive;
		return user.SocialId(eProviders);
	}
	
	public User GetUser(int nZalnoviaID)
	{
		for (int nIndex = 0; nIndex < m_users.Count; nIndex++)
		{
			if (m_users[nIndex].m_nZalnoviaUserID == nZalnoviaID)
			{
				return m_users[nIndex];
			}
		}
		return null;
	}

	public User GetUser(string sUserName)
	{
		for (int nIndex = 0; nIndex < m_users.Count; nIndex++)
		{
			if (m_users[nIndex].m_sName == sUserName)
			{
				return m_users[nIndex];
			}
		}
		return null;
	}

	public int AddUser(User newUser)
	{
		newUser.m_nZalnoviaUserID = m_nNextZalnoviaUserID++;
		m_users.Add(newUser);
		return(newUser.m_nZalnoviaUserID);
	}
	
	public User GetAddUser(string sUserName)
	{
		User user					= GetUser(sUserName);
		if (user == null)
		{
			user					= new User();
			user.m_sName			= sUserName;
			AddUser(user);
		}
		return user;
	}
	
	public User GetUserById(string sUserId, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;
		return null;
	}
	
	public void RequestUserData(List<string> uniqueUserIDs, ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders &= m_eProvidersActive;
		#region Google Play Game Services
		if ((eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
		{
			RequestUserData_GPGS(uniqueUserIDs);
		}
		#endregion
	}
	
	public void RemoveUser(User user)
	{
		m_users.Remove(user);
	}
	
	private void RemoveUsers(ESocialProvider eProviders = ESocialProvider.k_eAll)
	{
		eProviders					&= m_eProvidersActive;
		
		// Remove all users for all social providers that are no longer logged in but keep the user that owns this player id.
		LinkedList<User> usersToRemove = new LinkedList<User>();
		for (int nUserIndex=0; nUserIndex < m_users.Count; ++nUserIndex)
		{
			if ((m_users[nUserIndex].m_eProvider & eProviders & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
			{
				m_users[nUserIndex].m_fbUserHash				= null;
				m_users[nUserIndex].m_fbWWWProfilePicture		= null;
				m_users[nUserIndex].m_fbProfilePicture			= null;
				m_users[nUserIndex].m_eProvider					&= ~ESocialProvider.k_eFacebook;
			}
			if ((m_users[nUserIndex].m_eProvider & eProviders & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices)
			{
				m_users[nUserIndex].m_gusUserProfile			= null;
				m_users[nUserIndex].m_eProvider					&= ~ESocialProvider.k_eGooglePlayGameServices;
			}
			if (m_users[nUserIndex].m_eProvider == ESocialProvider.k_eNone && m_users[nUserIndex] != m_playerUser)
			{
				usersToRemove.AddLast(m_users[nUserIndex]);
			}
		}

		for (LinkedListNode<User> current = usersToRemove.First; current != null; current = current.Next)
		{
			RemoveScores(current.Value.m_nZalnoviaUserID);
			m_users.Remove(current.Value);
		}

		ZalnoviaCore.Log("ZalnoviaSocial: Removed " + usersToRemove.Count + " users.");

		if (NewUserData != null)
		{
			NewUserData(eProviders);
		}
	}
	#endregion

	#endregion
	
	#region Facebook Methods
	// ======================================================
	// Facebook Methods
	// ======================================================

	#region FB Friends and Permissions
	private string FBFriendID(int nFriendIndex)
	{
		if ((m_eProvidersActive & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			if (m_fbPlayerFriends == null || nFriendIndex < 0 || nFriendIndex >= m_fbPlayerFriends.Count)
			{
				return null;
			}
			Dictionary<string, object> friend			= m_fbPlayerFriends[nFriendIndex] as Dictionary<string, object>;
			if (friend == null)
			{
				return null;
			}
			return friend["id"] as string;
		}
		return null;
	}

	private List<object> FBGetFriendsList()
	{
		return m_fbPlayerFriends;
	}

	private void FBArePermissionsGranted(List<string> sRequiredPermissions, Action<bool> onResult)
	{
		if (sRequiredPermissions.Count == 0)
		{
			onResult(true);
			return;
		}

		List<string> pendingPermissions								= new List<string>(sRequiredPermissions);
		FBRequestLatestPermissions(delegate(string sError, object result)
		                           {
			if (sError == null && result != null)
			{
				Dictionary<string, object> resultHash				= result as Dictionary<string, object>;
				if (resultHash != null)
				{
					List<object> permissions						= resultHash["data"] as List<object>;
					if (permissions != null)
					{
						for (int nIndex = 0; nIndex < permissions.Count; ++nIndex)
						{
							Dictionary<string, object> permission	= permissions[nIndex] as Dictionary<string, object>;
							if (permission != null)
							{
								object permissionName				= permission["permission"];
								object permissionStatus				= permission["status"];
								string sName						= (permissionName == null ? null : permissionName.ToString());
								string sStatus						= (permissionStatus == null ? null : permissionStatus.ToString());
								ZalnoviaCore.DebugLog("ZalnoviaSocial[Facebook]: FBArePermissionsGranted received: " + sName + " : " + sStatus);

								int nPendingIndex					= 0;
								while (nPendingIndex < pendingPermissions.Count)
								{
									if (sName == pendingPermissions[nPendingIndex] && sStatus == "granted")
									{
										ZalnoviaCore.DebugLog("ZalnoviaSocial[Facebook]: permission " + sName + " granted.");
										pendingPermissions.RemoveAt(nPendingIndex);
									}
									else
									{
										++nPendingIndex;
									}
								}
							}
						}
					}
				}
			}
			onResult(pendingPermissions.Count == 0);
		});
	}
	#endregion

	#region FB Delegates
	private void FBLoginSucceeded()
	{
		if (m_bFBUserMeDataRequested == false)
		{
			m_bFBUserMeDataRequested				= true;
			ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Logged in, requesting user's me data...");
			FBRequestUserMeData(delegate(string error, object result)
			                    {
				if (error != null || result == null)
				{
					ZalnoviaCore.LogError("ZalnoviaSocial[Facebook]: ERROR receiving user me data: " + error);
					if (NetworkLogInFail != null)
					{
						NetworkLogInFail(ESocialProvider.k_eFacebook);
					}
					FBLogOut();
					return;
				}

				if (m_sFBPlayerUserID != null)
				{
					ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Duplicate user me data received (" + m_playerUser.m_sName + " so ignoring it.");
					return;
				}

				Dictionary<string, object> userHash		= result as Dictionary<string, object>;
				if (userHash == null)
				{
					return;
				}

				m_sFBPlayerUserID						= userHash["id"] as string;

				FBSetupUser(m_playerUser, userHash);
				m_sPlayerAlias							= m_playerUser.m_sName;
				ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: User me data received (" + m_playerUser.m_sName);

				if(userHash.ContainsKey("friends"))
				{
					Dictionary<string, object> fbFriendsHash	= userHash["friends"] as Dictionary<string, object>;
					if (fbFriendsHash != null && fbFriendsHash.ContainsKey("data"))
					{
						List<object> fbFriends				= fbFriendsHash["data"] as List<object>;
						m_fbPlayerFriends					= new List<object>();
						
						if (fbFriends != null && m_fbPlayerFriends != null)
						{
							for(int i=0; i < fbFriends.Count; i++)
							{
								Dictionary<string, object> friend				= fbFriends[i] as Dictionary<string, object>;
								if (friend != null && friend.ContainsKey("installed"))
								{
									string sInstalled							= friend["installed"].ToString ();
									if (sInstalled != null && sInstalled.Equals("True", StringComparison.OrdinalIgnoreCase))
									{
										m_fbPlayerFriends.Add(friend);
										if (m_bFacebookLogging)
											ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: adding friend: " + friend["name"]);
									}
								}
							}
						}
					}
				}

				FBEnableFrictionlessRequests();

				if (NetworkLogInSuccess != null)
				{
					NetworkLogInSuccess(ESocialProvider.k_eFacebook);
				}

				// Request scores immediately...
				FBRequestPublishPermissions();
			});
		}
		else
		{
			ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Logged in, user me data already requested, so not requesting it again.");
		}
	}
	
	private void FBLoginFailed(string sError)
	{
		ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Login failed, error: " + sError);
		if (NetworkLogInFail != null)
		{
			NetworkLogInFail(ESocialProvider.k_eFacebook);
		}
	}

	private void FBReauthorizationSucceeded()
	{
		ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Publish permissions granted.");
		RequestScores (ESocialProvider.k_eFacebook);
	}
	
	private void FBReauthorizationFailed(string sError)
	{
		ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Publish permissions denied. Error: " + sError + " Check your app isn't in Sandbox mode and a non-developer is trying to access it, or you are not auto-logged in as a different user than is authorising in Facebook.");
		RequestScores (ESocialProvider.k_eFacebook);
	}

	/// <summary>
	/// Fetch Facebook profile picture for desired user
	/// </summary>
	public void FetchFacebookProfilePic(string facebookId, Action<Texture2D> action)
	{
		m_sFacebookUserPictureWidth = m_sFacebookUserPictureHeight = (QualitySettings.GetQualityLevel () >= 2 ? 128 : 64);
		StartCoroutine(FetchFBProfilePicCoroutine(facebookId, action));
	}
	
	private IEnumerator FetchFBProfilePicCoroutine(string facebookId, Action<Texture2D> action)
	{
		// fallback to placeholder if face book id is null
		if (string.IsNullOrEmpty(facebookId))
		{
			facebookId = m_sFacebookTestUserId;
		}
		
		string url = String.Format("https://graph.facebook.com/v2.7/{0}/picture?type=square&height={1}&width={2}", facebookId, m_sFacebookUserPictureHeight, m_sFacebookUserPictureWidth);
		
		var www = new WWW(url);
		
		yield return www;
		if (www.isDone && (www.error == null))
		{
			action(www.texture);
		}
		else
		{
			action(null);
		}
	}

	private void FBAwake()
	{
		// Note: this only works once when first called - because its async. Situation is now handled by game engine auto logging back in so the API notices.
		if ((m_eProvidersActive & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook && !FB.IsInitialized)
		{
			FB.Init(new Facebook.Unity.InitDelegate(FBInitComplete), new Facebook.Unity.HideUnityDelegate(FBHideUnity));
		}
	}

	private void FBOnDestroy()
	{
	}

	private void OnApplicationPause_Facebook_FB(bool pauseStatus)
	{
		if (!pauseStatus)
		{
			if (FB.IsInitialized)
			{
				FB.ActivateApp();
			}
			else
			{
				FB.Init(new Facebook.Unity.InitDelegate(FBInitComplete), new Facebook.Unity.HideUnityDelegate(FBHideUnity));
			}
		}
	}
	
	private bool FBIsLoggedIn()
	{
		return ((m_eProvidersActive & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook && FB.IsLoggedIn);
	}

	private void FBLogIn()
	{
		if ((m_eProvidersActive & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook && !FB.IsLoggedIn)
		{
			ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Logging in...");
			FB.LogInWithReadPermissions(m_sFacebookBasicPermissions, delegate(Facebook.Unity.ILoginResult result)
			                                  {
				if (result.Error != null)
				{
					FBLoginFailed(result.Error);
				}
				else
				{
					FBLoginSucceeded();
				}
			});
		}
	}

	private void FBLogOut()
	{
		if ((m_eProvidersActive & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Logged out.");
			FB.LogOut();
			m_sFBPlayerUserID			= null;
			m_fbPlayerFriends			= null;
			m_bFBUserMeDataRequested	= false;
			if (NetworkLogOut != null)
			{
				NetworkLogOut(ESocialProvider.k_eFacebook);
			}
		}
	}

	private void FBInitComplete()
	{
		ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: FB.Init completed");	

		AndroidJNIHelper.debug = false;

		FB.ActivateApp();

		if (FB.IsLoggedIn)
		{
			FBLoginSucceeded();
		}
	}
	
	private void FBHideUnity(bool bIsGameShown)
	{
		ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Facebook is " + (bIsGameShown ? "removing" : "showing") + " web view.");
		ZalnoviaCore.GlobalBroadcastMessage ("OnApplicationFocus", bIsGameShown);
	}

	private void FBRequestLatestPermissions(Action<string, object> onComplete)
	{
		FB.API("/me/permissions", Facebook.Unity.HttpMethod.GET, delegate(Facebook.Unity.IGraphResult result)
		                                {
			object permissionResultObj							= null;
			if (result.RawResult != null)
			{
				permissionResultObj								= Facebook.MiniJSON.Json.Deserialize(result.RawResult);
			}
			onComplete(result.Error, permissionResultObj);
		});
	}

	private void FBRequestUserMeData(Action<string, object> onComplete)
	{
		string sUserFields										= string.Format(k_sFBUserFieldsFormat, m_sFacebookUserPictureWidth, m_sFacebookUserPictureHeight);
		string sSelf											= "me?fields=" + sUserFields + ",friends.fields(" + sUserFields + ",installed)";
		
		FB.API(sSelf, Facebook.Unity.HttpMethod.GET, delegate(Facebook.Unity.IGraphResult result)
		                                {
			object userObj	= null;
			if (result.Error == null && !string.IsNullOrEmpty(result.RawResult))
			{
				userObj										= Facebook.MiniJSON.Json.Deserialize(result.RawResult);
			}
			onComplete(result.Error, userObj);
		});
	}

	private void FBEnableFrictionlessRequests()
	{
		// Discontinued in new API.
	}

	private string FBAccessToken
	{
		get
		{
			return Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
		}
	}
	#endregion

	#region FB Leaderboard and Score Methods
	// Get the Facebook friends list after the server provide us with the user data...
	private void FBRequestPublishPermissions()
	{
		FBArePermissionsGranted(m_sFacebookPublishPermissions, delegate(bool bIsGranted)
		                        {
			if (bIsGranted)
			{
				ZalnoviaCore.Log ("ZalnoviaSocial[Facebook]: Publish permissions already granted.");
				RequestScores (ESocialProvider.k_eFacebook);
			}
			else
			{
				FB.LogInWithPublishPermissions(m_sFacebookPublishPermissions, delegate(Facebook.Unity.ILoginResult result)
				                                     {
					if (result.Error != null)
					{
						FBReauthorizationFailed(result.Error);
					}
					else
					{
						FBReauthorizationSucceeded();
					}
				});
			}
		});
	}
	
	// Get the player's scores, which should include some of the player's friends...
	private void FBGetScores(int nMaxScores, Action<string, object> onComplete)
	{
		ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Requesting leaderboard scores...");
		
		string sUserFields			= string.Format(k_sFBUserFieldsFormat, m_sFacebookUserPictureWidth, m_sFacebookUserPictureHeight);
		string url					= m_sFacebookAppKey + "/scores?limit=" + nMaxScores + "&fields=user.fields(" + sUserFields + "),score,application";
		
		FB.API(url, Facebook.Unity.HttpMethod.GET, delegate(Facebook.Unity.IGraphResult result)
		                                {
			object resultObj			= null;
			if (result.RawResult != null)
			{
				resultObj				= Facebook.MiniJSON.Json.Deserialize(result.RawResult);
			}
			onComplete(result.Error, resultObj);
		});
	}

	// Post a new score against the leaderboard.
	private void FBPostScore(string sUserID, long nScore, Action<bool> completionHandler)
	{
		ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Posting leaderboard score (" + nScore + ")...");
		
		if (sUserID == null)
		{
			ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: FBPostScore requires a valid userID, score not posted.");
			completionHandler(false);
			return;
		}

		FBArePermissionsGranted(m_sFacebookPublishPermissions, delegate(bool bIsGranted)
		                        {
			if (bIsGranted)
			{
				ZalnoviaCore.DebugLog("ZalnoviaSocial[Facebook]: publish_actions permission granted. Posting score:" + nScore + "...");
				
				string url						= sUserID + "/scores";
				Dictionary<string, string> scoreData = new Dictionary<string, string>
				{
					{ "score", nScore.ToString() }
				};
				FB.API(url, Facebook.Unity.HttpMethod.POST, delegate(Facebook.Unity.IGraphResult result)
				                                {
					if (result.Error == null && result.RawResult != null)
					{
						bool bDidSucceed		= false;
						bool.TryParse(result.RawResult, out bDidSucceed);
						completionHandler(bDidSucceed);
					}
					else
					{
						completionHandler(false);
					}
				}, scoreData);
			}
			else
			{
				ZalnoviaCore.DebugLog("ZalnoviaSocial[Facebook]: publish_actions permission revoked. Unable to post score:" + nScore);
				completionHandler(false);
			}			
		});
	}
	#endregion
	
	#region FB Posting Methods	
	private void FBAwake_Posting()
	{
	}

	private void FBOnDestroy_Posting()
	{
	}

	private bool FBPost(string sStatus, string sPathToImage = null)
	{
		bool bDialogShown = false;
		if ((m_eProvidersActive & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			// Note URL cannot be null or calls will fail.
			FBArePermissionsGranted(m_sFacebookBasicPermissions, delegate(bool bIsGranted) {
				if (bIsGranted)
				{
					bDialogShown		 = true;
					System.Uri appURI	 = new System.Uri(m_sPostAppURL);
					FB.FeedShare(string.Empty, appURI, string.Empty, sStatus, string.Empty, null, string.Empty, delegate(Facebook.Unity.IShareResult result)
					                        {
						if (result.Error == null)
						{
							ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Post succeeded.");
							if (PostSuccess != null)
							{
								PostSuccess(ESocialProvider.k_eFacebook);
							}
						}
						else
						{
							ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Post failed or cancelled.");							
							if (PostFail != null)
							{
								PostFail(ESocialProvider.k_eFacebook);
							}
						}
					});
				}
				else
				{
					ZalnoviaCore.DebugLog("ZalnoviaSocial[Facebook]: basic permission revoked logging out.");
					LogOut(ESocialProvider.k_eFacebook);
				}
			});
		}
		return bDialogShown;
	}

	public bool FBSendRequest(string sMessage, string sTitle = null, EAudienceFilter eFilter = EAudienceFilter.k_eAll)
	{
		bool bDialogShown = false;
		if ((m_eProvidersActive & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
		{
			// Ensure we have permission to post basic requests...
			FBArePermissionsGranted(m_sFacebookBasicPermissions, delegate(bool bIsGranted) {
				if (bIsGranted)
				{
					bDialogShown = true;
					List<object> filters;
					if (eFilter == EAudienceFilter.k_eAll)	filters		= null;
					else									filters		= new List<object>() { (eFilter == EAudienceFilter.k_eAppUsers ? "app_users" : "app_non_users") };

					FB.AppRequest(sMessage, null, filters, null, null, string.Empty, sTitle, delegate(Facebook.Unity.IAppRequestResult result) 
					                        {
						if (result.Error == null && result.RawResult != null)
						{
							int counter                     = 0;
							int start                       = 0;
							while ((start = result.RawResult.IndexOf("to", start)) != -1 )
							{
								start                      += "to".Length;
								counter++;
							}
							if (PostSuccessResponse != null)
							{
								PostSuccessResponse(ESocialProvider.k_eFacebook, counter.ToString());
							}
							ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: AppRequest succeeded, sent to " + counter + " users.");
						}
						else
						{
							ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: AppRequest failed or cancelled.");
							if (PostFail != null)
							{
								PostFail(ESocialProvider.k_eFacebook);
							}
						}
					});
				}
				else
				{
					ZalnoviaCore.DebugLog("ZalnoviaSocial[Facebook]: basic permission revoked logging out.");
					LogOut(ESocialProvider.k_eFacebook);
				}
			});
		}
		return bDialogShown;
	}
	#endregion	

	#region FB Delegates
	private void FBRetrieveScoresDidLoad(string error, object result)
	{
		if (error != null)
		{
			ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Scores not received, error: " + error);
			return;
		}
		
		// Find the first FB leaderboard (there should only ever be one)...
		int nIndex														= 0;
		for (; nIndex != m_leaderboardNames.Count; ++nIndex)
		{
			Leaderboard lb												= m_leaderboards[m_leaderboardNames[nIndex]];
			if ((lb.m_eProvider & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook)
			{
				break;
			}
		}
		if (nIndex == m_leaderboardNames.Count)
		{
			ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: ERROR: scores received but no Facebook leaderboard exists to put them into.");
			return;
		}
		
		Leaderboard leaderboard											= m_leaderboards[m_leaderboardNames[nIndex]];
		Dictionary<string, object> rocData								= result as Dictionary<string, object>;
		if (rocData != null)
		{
			leaderboard.m_fbLeaderboard									= rocData["data"] as List<object>;
		}
		
		if (leaderboard.m_fbLeaderboard != null)
		{
			ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: " + leaderboard.m_fbLeaderboard.Count + " scores received.");
		}
		else
		{
			ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: No scores received.");
		}
		MergeUserScores(ESocialProvider.k_eFacebook);

		FBRequestUserPictures();
	}
	#endregion

	#region FB Leaderboards
	// Add the scores we got from the server
	private void FBMergeUserScores(string sLeaderboardName)
	{
		Leaderboard leaderboard							= m_leaderboards[sLeaderboardName];
		if (leaderboard == null || leaderboard.m_fbLeaderboard == null)
		{
			return;
		}
		
		for (int nIndex = 0; nIndex < leaderboard.m_fbLeaderboard.Count; ++nIndex)
		{
			Dictionary<string, object> oneRecord		= leaderboard.m_fbLeaderboard[nIndex] as Dictionary<string, object>;
			if (oneRecord != null)
			{
				Dictionary<string, object> track		= oneRecord["user"] as Dictionary<string, object>;
				if (track != null && oneRecord.ContainsKey ("score"))
				{
					string sScore						= oneRecord ["score"].ToString();
					long nScore							= long.Parse(sScore);
					User user							= FBGetAddUser(track);
					if (user != null)
					{
						if (IsUserScoreOutOfDate(sLeaderboardName, user, nScore))
						{
							continue;
						}

						Score trackScore						= InsertScore(sLeaderboardName, nScore, user.m_nZalnoviaUserID);
						if (trackScore.m_nValue == nScore)
						{
							trackScore.m_eProvider				|= ESocialProvider.k_eFacebook;
							trackScore.m_fbScore				= oneRecord;
						}
					}
				}
			}
		}
	}
	#endregion

	#region FB Users

	private bool FBSetupUser(User user, Dictionary<string, object> userHash)
	{
		if (user == null || userHash == null)
		{
			return false;
		}
		user.m_eProvider					|= ESocialProvider.k_eFacebook;
		user.m_fbUserHash					 = userHash;
		if (userHash.ContainsKey("name"))
		{
			user.m_sName					 = userHash["name"].ToString();
		}
		if (userHash.ContainsKey("gender"))
		{
			string sGender					 = userHash["gender"] as string;
			user.m_eGender					 = (sGender == null ? ESocialUserGender.k_eUnknown : (sGender == "female" ? ESocialUserGender.k_eFemale : ESocialUserGender.k_eMale));
		}
		else						
		{
			user.m_eGender					 = ESocialUserGender.k_eUnknown;
		}
		if (userHash.ContainsKey("locale"))
		{
			user.m_sLocale					 = userHash["locale"] as string;
		}
		
		if (m_bFacebookLogging)				ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: adding facebook user data for " + user.m_sName);
		
		if (userHash.ContainsKey("age_range"))
		{
			Dictionary<string, object> age_range = userHash["age_range"] as Dictionary<string, object>;
			if (age_range != null && age_range.ContainsKey("min") && age_range.ContainsKey("max"))
			{
				user.m_nAgeRangeMin					 = int.Parse(age_range["min"] as string);
				user.m_nAgeRangeMax					 = int.Parse(age_range["max"] as string);
			}
		}
		
		if (userHash.ContainsKey("birthday"))
		{
			user.m_sBirthday				 = userHash["birthday"] as string;
		}
		if (userHash.ContainsKey("email"))
		{
			user.m_sEmail					 = userHash["email"] as string;
		}
		return true;
	}

	private User FBGetAddUser(Dictionary<string, object> userHash)
	{
		string sTestUserID					= userHash["id"].ToString();
		User user							= FBGetUser(sTestUserID);
		if (user != null)
		{
			return user;
		}
		
		string sUserName					= userHash["name"].ToString();
		user								= FBGetNonFBUser(sUserName);
		if (user == null)
		{
			user							= new User();
			AddUser(user);
		}
		FBSetupUser(user, userHash);
		return user;
	}

	private User FBGetAddUserFriend(string sFBUserID)
	{
		Dictionary<string, object> friend	= FBGetFriendHash(sFBUserID);		
		if (friend != null)
		{
			return FBGetAddUser(friend);
		}
		return null;
	}

	private User FBGetUser(string sFBUserID)
	{
		for (int nUserIndex = 0; nUserIndex < m_users.Count; ++nUserIndex)
		{
			if ((m_users[nUserIndex].m_eProvider & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook && m_users[nUserIndex].m_fbUserHash != null && (m_users[nUserIndex].m_fbUserHash["id"] as string) == sFBUserID)
			{
				// We found it, or add it if we didnt somewhere.
				return m_users[nUserIndex];
			}
		}

		return null;
	}

	private Dictionary<string, object> FBGetFriendHash(string sFBUserID)
	{
		if (m_fbPlayerFriends != null)
		{
			for (int nIndex=0; nIndex < m_fbPlayerFriends.Count; ++nIndex)
			{
				Dictionary<string, object> friend							= m_fbPlayerFriends[nIndex] as Dictionary<string, object>;
				if (friend != null)
				{
					string sTestUserID										= friend["id"] as string;
					if (sTestUserID == sFBUserID)
					{
						return friend;
					}
				}
			}
		}
		return null;
	}
	
	private User FBGetNonFBUser(string sUserName)
	{
		for (int nUserIndex = 0; nUserIndex < m_users.Count; ++nUserIndex)
		{
			if ((m_users[nUserIndex].m_eProvider & ESocialProvider.k_eFacebook) != ESocialProvider.k_eFacebook && m_users[nUserIndex].m_sName == sUserName)
			{
				// We found it, or add it if we didnt somewhere.
				return m_users[nUserIndex];
			}
		}
		
		return null;
	}
	
	private bool FBRequestUserPictures()
	{
		// Request missing profile pictures...
		if (!m_bFacebookDownloadUserPictures)
		{
			return false;
		}

		for (int nIndex=0; nIndex < m_users.Count; ++nIndex)
		{
			if ((m_users[nIndex].m_eProvider & ESocialProvider.k_eFacebook) == ESocialProvider.k_eFacebook && m_users[nIndex].m_fbProfilePicture == null && m_users[nIndex].m_fbWWWProfilePicture == null && m_users[nIndex].m_fbUserHash != null)
			{
				Dictionary<string, object> picture		= m_users[nIndex].m_fbUserHash["picture"] as Dictionary<string, object>;
				if (picture != null)
				{
					Dictionary<string, object> data		= picture["data"] as Dictionary<string, object>;
					if (data != null)
					{
						string sPictureURL				= data["url"] as string;
						if (sPictureURL != null)
						{
							if (m_bFacebookLogging)		ZalnoviaCore.Log("ZalnoviaSocial[Facebook]: Requesting profile picture data for user:" + m_users[nIndex].m_sName + " at url:" + sPictureURL);
							m_users[nIndex].m_fbWWWProfilePicture = new WWW(sPictureURL);
						}
					}
				}
			}
		}
		return true;
	}
	#endregion
	#endregion

	#region GooglePlayGameServices
	// ======================================================
	// Google Play Game Services Methods
	// ======================================================

	#region GPGS Achievements

	private string[] GetAchievementIds_GPGS()
	{
		if (string.IsNullOrEmpty(m_sGPGServicesID) || !IsLoggedIn(ESocialProvider.k_eGooglePlayGameServices))
		{
			return EmptyStringArray;
		}
		
		if (m_GPGAchievementsMap == null)
		{
			return EmptyStringArray;
		}
		return m_GPGAchievementsMap.Keys.ToArray();
	}
	
	private void SetupGPGAchievementIds(List<GooglePlayGamesItem> items)
	{
		if (m_GPGAchievementsMap == null)
		{
			m_GPGAchievementsMap = new Dictionary<string, string>();
		}
		else
		{
			m_GPGAchievementsMap.Clear();
		}
		
		if (items != null)
		{
			foreach (GooglePlayGamesItem item in items)
			{
				if (!string.IsNullOrEmpty(item.m_sTitle) && !string.IsNullOrEmpty(item.m_nUniqueId))
				{
					if (!m_GPGAchievementsMap.ContainsKey(item.m_sTitle))
					{
						m_GPGAchievementsMap.Add(item.m_sTitle, item.m_nUniqueId);
					}
					else
					{
						ZalnoviaCore.Log("ZalnoviaSocial[GPGS] - Could not add a google play games achievement because there is already one with the same key in the achievements map.");
					}
				}
				else
				{
					ZalnoviaCore.Log("ZalnoviaSocial[GPGS] - Could not add a google play games achievement because either the title or unique ID are empty/null.");
				}
			}
		}
		else
		{
			ZalnoviaCore.Log("ZalnoviaSocial[GPGS] - Could not add any google play games achievements because the input list is empty.");
		}
	}
	#endregion
	
	#region GPGS Leaderboards

	private void SetupGPGLeaderboardIds(List<GooglePlayGamesItem> items)
	{
		if (m_GPGLeaderboardMap == null)
		{
			m_GPGLeaderboardMap = new Dictionary<string, string>();
		}
		else
		{
			m_GPGLeaderboardMap.Clear();
		}

		if (items != null)
		{
			foreach (GooglePlayGamesItem item in items)
			{
				if (!string.IsNullOrEmpty(item.m_sTitle) && !string.IsNullOrEmpty(item.m_nUniqueId))
				{
					if (!m_GPGLeaderboardMap.ContainsKey(item.m_sTitle))
					{
						m_GPGLeaderboardMap.Add(item.m_sTitle, item.m_nUniqueId);
					}
					else
					{
						ZalnoviaCore.Log("ZalnoviaSocial[GPGS] - Could not add a google play games leaderboard because there is already one with the same key in the leaderboards map.");
					}
				}
				else
				{
					ZalnoviaCore.Log("ZalnoviaSocial[GPGS] - Could not add a google play games leaderboard because either the title or unique ID are empty/null.");
				}
			}
		}
		else
		{
			ZalnoviaCore.Log("ZalnoviaSocial[GPGS] - Could not add any google play games leaderboards because the input list is empty.");
		}
	}
	#endregion

	#region GPGS Users

	private User GetNonGPGSUser(string sUserName)
	{
		for (int nUserIndex = 0; nUserIndex < m_users.Count; ++nUserIndex)
		{
			if ((m_users[nUserIndex].m_eProvider & ESocialProvider.k_eGooglePlayGameServices) != ESocialProvider.k_eGooglePlayGameServices && m_users[nUserIndex].m_sName == sUserName)
			{
				// We found it, or add it if we didnt somewhere.
				return m_users[nUserIndex];
			}
		}
		
		return null;
	}
	#endregion
	
// ======================================================
// Google Play Game Services Delegates
// ======================================================
	
	#region GPGS Delegates Authentication
	
	private void Awake_GPGS()
	{
		if (m_bGooglePlayGameServicesActive)
		{
			m_eProvidersActive		|= ESocialProvider.k_eGooglePlayGameServices;

			GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder configBuilder = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder();
			if (m_sGPGSAuthScopes.Length > 0)
			{
				// Expanding the scopes beyond openId, Profile and games_lite.
				for (int n=0; n < m_sGPGSAuthScopes.Length; ++n)
				{
					ZalnoviaCore.Log("ZalnoviaSocial[GPGS] - Adding auth scope: " + m_sGPGSAuthScopes[n]);
					configBuilder.AddOauthScope(m_sGPGSAuthScopes[n]);
				}
			}
			else
			{
				ZalnoviaCore.LogWarning("ZalnoviaSocial[GPGS] - No auth scopes specified. Will fallback to games_lite.");
			}
			configBuilder.RequestServerAuthCode(false);

			GooglePlayGames.BasicApi.PlayGamesClientConfiguration playGamesClientConfiguration = configBuilder.Build();

			GooglePlayGames.PlayGamesPlatform.InitializeInstance(playGamesClientConfiguration);
			GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = m_bGPGSLogging;
			GooglePlayGames.PlayGamesPlatform.Activate();
			
			SetupGPGAchievementIds(m_GPGAchievementIds);
			SetupGPGLeaderboardIds(m_GPGLeaderboardIds);
		}
	}

	private void OnDestroy_GPGS()
	{
	}

	private bool IsLoggedIn_GPGS()
	{
		return UnityEngine.Social.localUser.authenticated;
	}

	private void LogIn_GPGS(bool bSilentLogInOnly = false)
	{
		if (m_bGooglePlayGameServicesActive)
		{
			ZalnoviaCore.Log("ZalnoviaSocial[GPGS] - Logging in " + (bSilentLogInOnly ? "(silently)" : string.Empty) + "...");
			GooglePlayGames.PlayGamesLocalUser localUser = GooglePlayGames.PlayGamesPlatform.Instance.localUser as GooglePlayGames.PlayGamesLocalUser;
			localUser.Authenticate(OnAuthenticate_GPGS, bSilentLogInOnly);
		}
	}

	private void LogOut_GPGS()
	{
		ZalnoviaCore.Log("ZalnoviaSocial[GPGS] - Logging out...");
		GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
		if (NetworkLogOut != null)
		{
			NetworkLogOut(ESocialProvider.k_eGooglePlayGameServices);
		}
	}

	private void OnAuthenticate_GPGS(bool authenticated)
	{
		ZalnoviaCore.Log("ZalnoviaSocial[GPGS] - auth callback, user logged in = " + authenticated);
		if (authenticated) 
		{
			if (UnityEngine.Social.localUser.authenticated)
			{
				SetupUser_GPGS(m_playerUser, UnityEngine.Social.localUser);
				m_sPlayerAlias						= m_playerUser.m_sName;
				ZalnoviaCore.Log("ZalnoviaSocial[GPGS]: Local user set up " + m_playerUser.m_sName);
				if (NewUserData != null)
				{
					NewUserData(ESocialProvider.k_eGooglePlayGameServices);
				}
			}
			PlayerPrefs.SetInt("AuthenticatedGPGS", 1);

			m_sGPGSAuthCode							= GooglePlayGames.PlayGamesPlatform.Instance.GetServerAuthCode();
			ZalnoviaCore.Log("[GPGS] User Id: " + GooglePlayGames.PlayGamesPlatform.Instance.GetUserId());

			ZalnoviaCore.Log("[GPGS] NetworkLogInSuccess null = " + (NetworkLogInSuccess == null));

			if (NetworkLogInSuccess != null)
			{
				NetworkLogInSuccess(ESocialProvider.k_eGooglePlayGameServices);
			}
			
			if (!string.IsNullOrEmpty(m_sGPGSAuthCode))
			{
				ZalnoviaCore.Log("[GPGS] GPGSAuthCode received.");
			}
			else
			{
				ZalnoviaCore.LogError("[GPGS] No GPGSAuthCode received!");
			}
		}
		else
		{
			PlayerPrefs.SetInt("AuthenticatedGPGS", -1);

			if (NetworkLogInFail != null)
			{
				NetworkLogInFail(ESocialProvider.k_eGooglePlayGameServices);
			}
		}
	}
	#endregion

	#region GPGS Delegates Achievements

	private void SyncSocialData()
	{
	}

	#endregion

	#region GPGS Delegates Leaderboards

	private void AddLeaderboard_GPGS(string sLeaderboardName, Leaderboard lb)
	{
		// Is this leaderboard actually in our leaderboard list?...
		if (!m_GPGLeaderboardMap.ContainsKey(sLeaderboardName))
		{
			ZalnoviaCore.Log("ZalnoviaSocial[GPGS]: WARNING Disabling GPGS support on leaderboard " + sLeaderboardName + " as not in the GPGS leaderboard id list on the ZalnoviaSocial prefab.");
			lb.m_eProvider			&= ~ESocialProvider.k_eGooglePlayGameServices;
			return;
		}

		if (!string.IsNullOrEmpty(m_sGPGServicesID))
		{
			lb.m_gusLeaderboard					= UnityEngine.Social.CreateLeaderboard();
			lb.m_gusLeaderboard.id				= sLeaderboardName;
			lb.m_gusLeaderboard.userScope		= lb.m_userScope;
			lb.m_gusLeaderboard.timeScope		= lb.m_timeScope;
			lb.m_gusLeaderboard.range			= new UnityEngine.SocialPlatforms.Range(lb.m_nFrom, lb.m_nTo);
		}
	}

	private void RequestScores_GPGS()
	{
	}

	private void PostScore_GPGS(string sLeaderboardName, long nScore)
	{
		if (IsLoggedIn(ESocialProvider.k_eGooglePlayGameServices))
		{
			// Is this leaderboard actually in our leaderboard list?...
			if (m_GPGLeaderboardMap.ContainsKey(sLeaderboardName))
			{
				string sLeaderboarId	= m_GPGLeaderboardMap[sLeaderboardName];

				// Convert the scores in the leaderboard first to send to GPGS:
				Leaderboard leaderboard	= m_leaderboards[sLeaderboardName];
				long nConvertedScore	= nScore;
				
				switch(leaderboard.m_eScoreFormat)
				{
				case EScoreFormatType.k_eInteger:									nConvertedScore = nScore; 			break;
				case EScoreFormatType.k_eFixedPoint1DP:					nConvertedScore = (nScore/10);		break;
				case EScoreFormatType.k_eFixedPoint2DP:					nConvertedScore = (nScore/100); 	break;
				case EScoreFormatType.k_eFixedPoint3DP:					nConvertedScore = (nScore/1000); 	break;
				case EScoreFormatType.k_eElapsedTimeMin:				nConvertedScore = (nScore*60000);	break;
				case EScoreFormatType.k_eElapsedTimeSec:				nConvertedScore = (nScore*1000);	break;
				case EScoreFormatType.k_eElapsedTimeHun:				nConvertedScore = (nScore*10);		break;
				case EScoreFormatType.k_eMoneyWhole:					nConvertedScore = nScore;			break;
				case EScoreFormatType.k_eMoney2DP:						nConvertedScore = nScore;			break;
				default: 							 								nConvertedScore = nScore; 			break;
				}
				
				if (m_bLeaderboardLogging)	ZalnoviaCore.Log("ZalnoviaSocial[GPGS] - posting converted score " + nConvertedScore + " to " + sLeaderboarId);
				
				UnityEngine.Social.ReportScore (nConvertedScore, sLeaderboarId, delegate(bool success) {});
			}
			else
			{
				ZalnoviaCore.Log("ZalnoviaSocial[GPGS] -  Unable to find leaderboard " + sLeaderboardName);
			}
		}
	}

	private void ShowNativeLeaderboardUI_GPGS(string sLeaderboardName)
	{
		if (!string.IsNullOrEmpty(sLeaderboardName))
		{
			GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(sLeaderboardName);
		}
		else
		{	
			UnityEngine.Social.ShowLeaderboardUI();
		}
	}
	
	#endregion

	// Report achievement if we have signed in.
	private void ReportAchievement_GPGS(string sAchievementName, float fPercentComplete)
	{
		if (UnityEngine.Social.localUser.authenticated)
		{
			UnityEngine.Social.ReportProgress(sAchievementName, System.Convert.ToDouble(fPercentComplete), (bool bSuccess) => {});
		}
	}

	private void ShowNativeAchievementsUI_GPGS()
	{
		UnityEngine.Social.ShowAchievementsUI();
	}

	#region GPGS Users
	private bool SetupUser_GPGS(User user, UnityEngine.SocialPlatforms.IUserProfile usUserProfile)
	{
		if (user == null || usUserProfile == null)
		{
			return false;
		}
		user.m_eProvider					|= ESocialProvider.k_eGooglePlayGameServices;
		// First setup the user from GPGS profile information static in the user profile object..
		user.m_gusUserProfile				 = usUserProfile;
		if (user.m_sName == null || user.m_eProvider == ESocialProvider.k_eGooglePlayGameServices)
		{
			user.m_sName					 = usUserProfile.userName;
		}
		// Then fetch the profile picture which comes later async.
		RequestUserPicture_GPGS(user);
		return true;
	}

	private User GetAddUser_GPGS(UnityEngine.SocialPlatforms.IUserProfile usUserProfile)
	{		
		User user							= GetAddUser(usUserProfile.userName);
		if (user != null)
		{
			user.m_eProvider				|= ESocialProvider.k_eGooglePlayGameServices;
			user.m_gusUserProfile			 = usUserProfile;
			user.m_sName					 = usUserProfile.userName;
			RequestUserPicture_GPGS(user);
		}
		return user;
	}
	
	private User GetUser_GPGS(string sGPGPlayerId)
	{
		for (int nUserIndex = 0; nUserIndex < m_users.Count; ++nUserIndex)
		{
			if ((m_users[nUserIndex].m_eProvider & ESocialProvider.k_eGooglePlayGameServices) == ESocialProvider.k_eGooglePlayGameServices && m_users[nUserIndex].m_gusUserProfile != null && m_users[nUserIndex].m_gusUserProfile.id == sGPGPlayerId)
			{
				// We found it, or add it if we didnt somewhere.
				return m_users[nUserIndex];
			}
		}
		
		return null;
	}
	
	private bool RequestUserData_GPGS(List<string> lUniqueUserIDs)
	{
		if (lUniqueUserIDs == null || lUniqueUserIDs.Count == 0)
		{
			return false;
		}
		string[] asUserIDs								= lUniqueUserIDs.ToArray();
		
		UnityEngine.Social.LoadUsers(asUserIDs, delegate(UnityEngine.SocialPlatforms.IUserProfile[] users) { // async means friends will be fetched later on.

			if (users != null)
			{
				ZalnoviaCore.Log("ZalnoviaSocial[GPGS]: User data received for " + users.Length + " users.");

				for (int nIndex = 0; nIndex < users.Length; ++nIndex)
				{
					User user							= GetAddUser(users[nIndex].userName);
					if (user != null)
					{
						SetupUser_GPGS(user, users[nIndex]);
					}
				}

				if (NewUserData != null)
				{
					NewUserData(ESocialProvider.k_eGooglePlayGameServices);
				}
			}
		});

		return true;
	}

	private bool RequestUserPicture_GPGS(User user)
	{
		if (m_bGPGSDownloadProfilePictures)
		{
			GooglePlayGames.PlayGamesUserProfile userProfile	= user.m_gusUserProfile as GooglePlayGames.PlayGamesUserProfile;
			if (userProfile != null && userProfile.image == null && !string.IsNullOrEmpty(userProfile.AvatarURL))
			{
				if (m_bGPGSLogging)				ZalnoviaCore.Log("ZalnoviaSocial[GPGS]: Requesting profile picture data for user:" + user.m_sName + " at url:" + userProfile.AvatarURL);
				user.m_bGPGSIsWaitingForImage	 = true;
				return true;
			}
		}
		return false;
	}
	#endregion

	#endregion
}
