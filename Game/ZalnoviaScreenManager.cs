using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System;
using TMPro;

/// <summary>
/// Manages all screens, popups and overlays
/// </summary>
public class ZalnoviaScreenManager : EventSubscriber, ICloneAndDeprecate
{
	private const string k_enumPath = "Code/Enums";
	private const int k_minPopupSorting = 100;
	private const int k_maxImmediateLoads = 5;
	public const string k_abGroupKey = "UIABTestGroup";
	private const float k_iPhoneXScreenAspectRatio = 2.16f;

	//----------------------------------------------------------------------
	/// <summary>
	/// Screens: 
	/// Only one screen is ever open at a time. Screens
	/// have a concept of forwards and backwards. By default they remember the
	/// screen that they came from but this can be overridden to specify a screen
	/// to transition back to.
	/// </summary>
	//----------------------------------------------------------------------
	[Tooltip("Screens: Only one screen is ever open at a time. Screens have a concept of forwards and backwards. By default they remember the screen that they came from but this can be overridden to specify a screen to transition back to.")]
	[SerializeField]
	private ScreenResource[] m_screens;
	
	//----------------------------------------------------------------------
	/// <summary>
	/// Popups:
	/// There can be any number of popups open at once. They stack on top of
	/// each other. Backwards means closing the popup at the top of the stack.
	/// </summary>
	//----------------------------------------------------------------------
	[Tooltip("Popups: There can be any number of popups open at once. They stack on top of each other. Backwards means closing the popup at the top of the stack.")]
	[SerializeField]
	private ScreenResource[] m_popups;

	//----------------------------------------------------------------------
	/// <summary>
	/// Overlays:
	/// These are anything that falls outside of the Screen and Popup categories.
	/// There can be any number of overlays open at once. They are typically
	/// opened and closed by the screens that require them. For example,
	/// multiple screens might require a Top Bar overlay. Tutorial
	/// specific overlays are another good example of this type of UI.
	/// Overlays have no concept of backwards.
	/// </summary>
	//----------------------------------------------------------------------
	[Tooltip("Overlays: These are anything that falls outside of the Screen and Popup categories. There can be any number of overlays open at once. They are typically opened and closed by the screens that require them. For example, multiple screens might require a Top Bar overlay. Tutorial specific overlays are another good example of this type of UI. Overlays have no concept of backwards.")]
	[SerializeField]
	private ScreenResource[] m_overlays;

	[SerializeField, HideInInspector] private bool m_remap;

	[Header("Debug Safe Area In Editor")] 
	[SerializeField] private bool m_testSafeArea;

	[SerializeField] private GameObject m_safeAreaDebugPrefab;
	[SerializeField] private Rect m_debugEditorSafeArea;

	private ZalnoviaScreenBase m_currentScreen = null;
	[Space(10)] private Dictionary<int, ScreenResource> m_dict = new Dictionary<int, ScreenResource>();
	private List<ScreenResourceRequest> m_awaitingLoadQueue = new List<ScreenResourceRequest>();
	private List<ScreenResourceRequest> m_loadingQueue = new List<ScreenResourceRequest>();

	private static bool m_enumsSetup;
	private static int m_screenEnumSize;
	private static int m_popupEnumSize;
	private static int m_overlayEnumSize;

	[Space(8)] [SerializeField, Range(1, 10)] private int m_maxActiveLoads = 5;

	private TMP_FontAsset m_japaneseFont;
	private TMP_FontAsset m_koreanFont;
	private TMP_FontAsset m_chineseCNFont;
	private TMP_FontAsset m_chineseTWFont;

	[SerializeField, HideInInspector] private bool m_justAdded = true;


	/// <summary>
	/// Was this object newly added
	/// </summary>
	public bool WasJustAdded { get { return m_justAdded; } set { m_justAdded = value; } }

	/// <summary>
	/// Is currently remapping arrays to tailor constrained properties
	/// </summary>
	public bool IsRemapping { get { return m_remap; } set { m_remap = value; } }

	public bool AllAssetsLoaded
	{
		get
		{
			return m_loadingQueue.Count == 0 && m_awaitingLoadQueue.Count == 0;
		}
	}
	public static ScreenResource.ABGroup ABTestingGroup
	{
		get{ return ScreenResource.ABTestingGroup; }
		set{ ScreenResource.ABTestingGroup = value; }
	}
	/// <summary>
	/// Get the safe area I.E removes notches and edges
	/// </summary>
	public Rect SafeArea
	{
		get
		{
			Rect rect = Screen.safeArea;
			// Screen.safeArea is clamped so it never reports a size larger than the screen.
			rect.width = Mathf.Min(rect.width, Screen.width);
			rect.height = Mathf.Min(rect.height, Screen.height);
			return rect;
		}
	}

	/// <summary>
	/// The screens are only ever loaded one at a time
	/// </summary>
	public ZalnoviaScreenBase CurrentScreen
	{
		get
		{
			return m_currentScreen;
		}
	}

	/// <summary>
	/// Preloads the queued UI resources
	/// </summary>
	protected IEnumerator PreloadAsyncRoutine()
	{
		// This loops without yielding while LoadNextAsync keeps starting loads; it only waits a
		// frame once the active-load cap is reached and null comes back.
		while(m_awaitingLoadQueue.Count > 0)
		{
			ResourceRequest request = LoadNextAsync();
			if(request == null)
			{
				yield return null;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// load whatever the AB group was set to in the last session
		ABTestingGroup = (ScreenResource.ABGroup)PlayerPrefs.GetInt(k_abGroupKey, 0);
	}
	
	private void Start()
	{
		Initialize();
		DisplaySettings();
		StartCoroutine(PreloadAsyncRoutine());
	}

	protected override void Subscribe()
	{
		SubscribeTo(ZalnoviaUIEventCode.GoToScreen, OnGoToScreen);
		SubscribeTo(ZalnoviaUIEventCode.OpenPopup, OnOpenPopup);
		SubscribeTo(ZalnoviaUIEventCode.ClosePopup, OnClosePopup);
		SubscribeTo(ZalnoviaUIEventCode.Back, OnBack);
		SubscribeTo(ZalnoviaUIEventCode.RaycastAndBack, OnRaycastAndBack);
		SubscribeTo(ZalnoviaUIEventCode.ScreenOpened, OnScreenOpened);
		SubscribeTo(ZalnoviaUIEventCode.OpenOverlay, OnOpenOverlay);
		SubscribeTo(ZalnoviaUIEventCode.CloseOverlay, OnCloseOverlay);
		SubscribeTo(ZalnoviaUIEventCode.CloseUnusedOverlays, OnCloseUnusedOverlays);
		SubscribeTo(ZalnoviaUIEventCode.Prewarm, OnPrewarm);
		SubscribeTo(ZalnoviaUIEventCode.RefreshContent, OnRefreshContent);


		base.Subscribe();
	}
	private void OnRefreshContent(Enum enumType, object parameter)
	{
		// A non-array parameter is sent to the current screen and to every open popup and overlay;
		// an array sends data only to the named entry.
		if(parameter == null || !parameter.GetType().IsArray) // only supply the prefab, no name
		{
			object data = null;
			if(parameter != null)
			{
				data = parameter;
			}

			if(m_currentScreen != null)
			{
				m_currentScreen.RefreshContent(data);
			}

			for(int i=0; i<m_popups.Length; ++i)
			{
				if(m_popups[i].Instance != null && m_popups[i].Instance.IsOpen)
				{
					m_popups[i].Instance.RefreshContent(data);
				}
			}

			for(int i=0; i<m_overlays.Length; ++i)
			{
				if(m_overlays[i].Instance != null && m_overlays[i].Instance.IsOpen)
				{
					m_overlays[i].Instance.RefreshContent(data);
				}
			}
		}
		else // supply the screen name as well as the data
		{
			object[] parameters = (object[])parameter;

			// Arrays with fewer than two elements are ignored.
			if(parameters.Length > 1)
			{
				object screenEnum = parameters[0];
				object data = parameters[1];
				int id = -1;

				if(screenEnum.GetType() == typeof(ScreenNames))
				{
					id = EnumToResourceIndex((ScreenNames)screenEnum);
				}
				else if(screenEnum.GetType() == typeof(PopupNames))
				{
					id = EnumToResourceIndex((PopupNames)screenEnum);
				}
				else if(screenEnum.GetType() == typeof(OverlayNames))
				{
					id = EnumToResourceIndex((OverlayNames)screenEnum);
				}

				// attempt to refresh
				if(m_dict.ContainsKey(id))
				{
					ZalnoviaScreenBase screen = m_dict[id].Instance;
				
					if(screen != null)
					{
						screen.RefreshContent(data);
					}
				}
			}
		}
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	private void Update() 
	{
		if(AllAssetsLoaded == false)
		{
			ProcessLoadingQueues();
		}

		// While the tutorial blocks back actions, no back input is read at all.
		if(Game.FTUE.CanUseBackAction == false)
		{
			return;
		}

		if(Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.Backspace))
		{
			// calling RaycastAndBack instead of Back will ensure that 
			// the button is clicked for focused screens before popping the topmost screen off the stack
			if(GestureController.CanPressButton())
			{
				EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RaycastAndBack);
			}
		}
	}

	protected override void OnDestroy()
	{
		m_currentScreen = null;
		base.OnDestroy();
	}

	private bool m_collisionSwitch = true;

	/// <summary>
	/// Shifts the sorting order of a screen that collides with the current
	/// screen so that one of them renders above the other
	/// </summary>
	private void CheckForScreenCollision(ZalnoviaScreenBase screen)
	{
		if(screen != null && m_currentScreen != null && m_currentScreen != screen)
		{
			int myLowOrder = m_currentScreen.GetLowestSortingOrder();
			int myHighOrder = m_currentScreen.GetHighestSortingOrder();
			int theirLowOrder = screen.GetLowestSortingOrder();
			int theirHighOrder = screen.GetHighestSortingOrder();

			// The ranges overlap when the lowest orders match, when the new low lies inside the
			// current range, or when the new high lies inside it. A range that fully contains the
			// current one is not caught.
			if((theirLowOrder == myLowOrder) || 
				(theirLowOrder > myLowOrder && theirLowOrder <= myHighOrder) ||
				(theirHighOrder >= myLowOrder && theirHighOrder <= myHighOrder))
			{
				// The switch alternates which of the two screens is pushed forward on successive
				// collisions, so repeated back-and-forth transitions do not keep raising the same
				// screen.
				if(m_collisionSwitch || m_currentScreen.HasCollided)
				{
					screen.SetSortingOver(m_currentScreen.GetHighestSortingOrder()+1);
					if(m_currentScreen.HasCollided)
					{
						m_collisionSwitch = !m_collisionSwitch;
					}

					LogScreenCollision(m_currentScreen.name, screen.name);
				}
				else
				{
					m_currentScreen.SetSortingOver(screen.GetHighestSortingOrder() +1);

					LogScreenCollision(screen.name, m_currentScreen.name);
				}
				
				screen.HasCollided = true;
				m_currentScreen.HasCollided = true;
				
				m_collisionSwitch = !m_collisionSwitch;
			}
		}
	}

	private void LogScreenCollision(string screen1, string screen2)
	{
		if(Application.isEditor)
		{
			screen1 = screen1.Replace("(Clone)", string.Empty);
			screen2 = screen2.Replace("(Clone)", string.Empty);
			Debug.LogWarning("Screen collision detected between: <b>" + screen1 + "</b> and <b>" +
				screen2 + "</b>\n" +
				"To avoid collision set the <b>Canvas Sort Order</b> in the prefab.\n" +
				"Screens that can transition to one another should have\n" +
				"different sorting orders. Shifting " + screen2 + " forward.\n"
			);
		}
	}

	private void ToggleGameRendering(ZalnoviaScreenBase screen)
	{
		if(RaceManager.HasInstance && RaceManager.CameraController != null)
		{
			RaceManager.CameraController.CameraEnabled = !screen.DisableGameRendering;
			RaceManager.CameraController.TouchDisabled = screen.DisableCameraTouch;
		}
	}

	//----------------------------------------------------------------------
	/// <summary>
	/// Sometimes screens pop up with a matching layer order. This
	/// is not ideal as it causes flickering when switching screens.
	/// This function attempts to resolve this issue by examining
	/// all the raycasters and their layer orders to find the next
	/// highest available layer number to make the popup appear above
	/// the current screen.
	/// </summary>
	//----------------------------------------------------------------------
	private void RaycastPopupSortingOrder(ZalnoviaScreenBase popup)
	{
		if(popup != null)
		{
			int sortOrder = k_minPopupSorting;

			EventSystem system = EventSystem.current;

			if(system != null)
			{
				List<RaycastResult> results = new List<RaycastResult>();
				PointerEventData tapData = new PointerEventData(system);
				tapData.position = new Vector2(Screen.width * .5f, Screen.height * .5f);
				system.RaycastAll(tapData, results);

				int count = results.Count;
				for(int i=0; i<count; ++i)
				{
					ZalnoviaScreenBase screen = results[i].gameObject.GetComponentInParent<ZalnoviaScreenBase>();
					if(screen != null && screen.IsOverlay == false && screen != popup)
					{
						// The first screen hit by a raycast from the centre is treated as the
						// topmost non-overlay UI; the popup is placed one order above its highest
						// canvas.
						sortOrder = screen.GetHighestSortingOrder() + 1; // one above the highest
						break; // look no further
					}
				}
			}

			// always clamp popups to the minimum
			// so that they end up above the screens
			if(sortOrder < k_minPopupSorting)
			{
				sortOrder = k_minPopupSorting;
			}

			// always ensure that the sort order is above the default
			// sorting order so that popups will never end up below 
			// a screen or overlay
			if(sortOrder < popup.DefaultSorting)
			{
				sortOrder = popup.DefaultSorting;
			}

			popup.SetSortingOver(sortOrder);
		}
	}
	
	private void OnGoToScreen(Enum enumType, object parameter)
	{
		ScreenNames screenName = ScreenNames.None;
		object payload = null;
		bool isForward = true;
		string prefabPath = null;
		bool screenActive = false;
		
		// parameter must not be null: GetType is called on it before any null check, so a null
		// GoToScreen payload throws here.
		if(parameter.GetType() == typeof(EventPayloadGoToScreen))
		{
			EventPayloadGoToScreen eventPayloadGoToScreen = (EventPayloadGoToScreen)parameter;
			isForward = eventPayloadGoToScreen.m_isForward;
			screenName = eventPayloadGoToScreen.m_target;
			payload = eventPayloadGoToScreen.m_payload;
		}
		else if(parameter.GetType().IsEnum && parameter.GetType() == typeof(ScreenNames))
		{
			screenName = (ScreenNames)parameter;
		}
		else if(parameter.GetType().IsArray) // we have a payload
		{
			object[] parameters = (object[])parameter;
			screenName = (ScreenNames)parameters[0];

			if(parameters.Length > 1)
			{
				payload = parameters[1];
			}
		}

		if(screenName != ScreenNames.None)
		{
			int id = EnumToResourceIndex(screenName);
			
			if(m_currentScreen != null)
			{
				// Requesting the already current screen is ignored, so its content is not
				// refreshed either.
				if(m_currentScreen.ScreenName != screenName)
				{
					m_currentScreen.Close();
				}
				else
				{
					return; // prevent spamming
				}
			}
			
			if(m_dict.ContainsKey(id)) // screen was loaded or is loading
			{
				ScreenResource resource = m_dict[id];
				
				if(resource.Instance != null) // screen is immediately available for update
				{
					ZalnoviaScreenBase newScreen = resource.Instance;
					
					if(m_currentScreen != null)
					{
						if(isForward == true) // going forwards
						{
							// remember who our source was
							// so that we can go back if needed
							newScreen.Source = m_currentScreen.ScreenName;
							// SourceObj is kept only when the previous screen has no ScreenName,
							// so OnBack can reopen it by reference instead of by name.
							newScreen.SourceObj = (m_currentScreen.ScreenName != ScreenNames.None)? null : m_currentScreen;
						}
					}

					screenActive = true;

					newScreen.RefreshContent(payload);
					// The collision check runs before Open so the new screen is shown with its
					// adjusted sorting order.
					CheckForScreenCollision(newScreen);
					newScreen.Open();
				}
				else // screen is loading for the first time
				{
					prefabPath = m_dict[id].PrefabPath;
				}
			}
			else // this screen has not been used
			{
				ScreenResource resource = FindScreenResource(m_screens, id);
				
				if(resource != null)
				{
					m_dict.Add(id, resource);
					prefabPath = resource.PrefabPath;
				}
			}
			
			// A screen whose load is already in flight gets a new request, but AddToLoadingQueue
			// drops it once LoadRequested is set.
			if(screenActive == false && string.IsNullOrEmpty(prefabPath) == false)
			{	
				AddToLoadingQueue(new ScreenResourceRequest(prefabPath, id, true, payload, isForward, false));
			}
		}
		else
		{
			Debug.LogWarning("[ZalnoviaScreenManager] - Ignoring goto screen request " + ScreenNames.None.ToString() + "!");
		}
	}


	public ZalnoviaScreenBase GetPopupIfOpen(PopupNames popup)
	{
		int id = EnumToResourceIndex(popup);
		if(m_dict.ContainsKey(id))
		{
			return m_dict[id].Instance;
		}
		return null;
	}

	private void OnOpenPopup(Enum enumType, object parameter)
	{
		PopupNames popupName = PopupNames.None;
		object payload = null;
		string prefabPath = null;
		bool popupActive = false;
		
		if(parameter.GetType().IsArray) // we have a payload
		{
			object[] parameters = (object[])parameter;
			popupName = (PopupNames)parameters[0];

			if(parameters.Length > 1)
			{
				payload = parameters[1];
			}
		}
		else
		{
			popupName = (PopupNames)parameter;
		}
		
		if(popupName != PopupNames.None)
		{
			int id = EnumToResourceIndex(popupName);
			
			if(m_dict.ContainsKey(id)) // popup was loaded or is loading
			{
				ScreenResource resource = m_dict[id];
				
				if(resource.Instance != null) // popup is immediately available for update
				{
					popupActive = true;
					resource.Instance.RefreshContent(payload);
					RaycastPopupSortingOrder(resource.Instance);
					resource.Instance.Open();
				}
				else // popup is loading for the first time
				{
					prefabPath = m_dict[id].PrefabPath;
				}
			}
			else // popup has not been used
			{
				ScreenResource resource = FindScreenResource(m_popups, id);
				
				if(resource != null)
				{
					m_dict.Add(id, resource);
					prefabPath = resource.PrefabPath;
				}
			}
			
			if(popupActive == false && string.IsNullOrEmpty(prefabPath) == false)
			{	
				AddToLoadingQueue(new ScreenResourceRequest(prefabPath, id, true, payload));
			}
		}
		else
		{
			Debug.LogWarning("[ZalnoviaScreenManager] - Ignoring open popup request " + PopupNames.None.ToString() + "!");
		}
	}

	private void OnClosePopup(Enum enumType, object parameter)
	{
		PopupNames popupName = (PopupNames)parameter;
		int id = EnumToResourceIndex(popupName);
		
		if(m_dict.ContainsKey(id))
		{
			ZalnoviaScreenBase popup = m_dict[id].Instance;
			
			if(popup != null && popup.IsOpen == true)
			{
				popup.Close();
			}
		}
	}
	
	private void OnBack(Enum enumType, object parameter)
	{
		if(m_currentScreen != null)
		{
			// Going back by name routes a non-forward GoToScreen, so the target does not record
			// this screen as its own source.
			if(m_currentScreen.Source != ScreenNames.None)
			{
				m_currentScreen.OnBackButton();
				EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, new EventPayloadGoToScreen(m_currentScreen.Source, null, false));
			}
			else if(m_currentScreen.SourceObj != null)
			{
				m_currentScreen.SourceObj.Open();
			}
		}
	}

	private void OnRaycastAndBack(Enum enumType, object parameter)
	{
		EventSystem system = EventSystem.current;
		bool backButtonActivated = false;
		
		// try to detect which popup is in the position of the touch
		// and send the back command to the top one
		
		if(system != null)
		{
			List<RaycastResult> results = new List<RaycastResult>();
			PointerEventData tapData = new PointerEventData(system);
			// Back is sent to whatever UI lies under the screen centre, so a popup covering the
			// centre gets it before the current screen does.
			tapData.position = new Vector2(Screen.width*0.5f, Screen.height*0.5f);
			system.RaycastAll(tapData, results);
			
			int count = results.Count;
			for(int i=0; i<count; ++i)
			{
				ZalnoviaScreenBase popup = results[i].gameObject.GetComponentInParent<ZalnoviaScreenBase>();
				
				if(popup != null && popup.IgnoreRaycastBack == false)
				{
					popup.OnBackButton();
					backButtonActivated = true;
					break; // look no further
				}
			}
		}
		
		if(backButtonActivated == false && m_currentScreen != null)
		{
			m_currentScreen.OnBackButton();
		}
	}
	
	private void OnScreenOpened(Enum enumType, object parameter)
	{
		m_currentScreen = (ZalnoviaScreenBase)parameter;
		ToggleGameRendering(m_currentScreen);
	}
	
	private void OnOpenOverlay(Enum enumType, object parameter)
	{
		OverlayNames overlayName = OverlayNames.None;
		object payload = null;
		string prefabPath = null;
		bool overlayActive = false;
		bool openImmediate = false;
		
		if(parameter.GetType().IsArray) // we have a payload
		{
			object[] parameters = (object[])parameter;
			overlayName = (OverlayNames)parameters[0];
			if(parameters.Length > 1)
			{
				payload = parameters[1];
				if(parameters.Length > 2)
				{
					openImmediate = (bool)parameters[2];
				}
			}
		}
		else
		{
			overlayName = (OverlayNames)parameter;
		}
		
		// This runs before the None check; None maps to -1 and is then ignored.
		int id = EnumToResourceIndex(overlayName);
		
		if(overlayName != OverlayNames.None)
		{						
			if(m_dict.ContainsKey(id)) // overlay was loaded or is loading
			{
				ScreenResource resource = m_dict[id];
				
				if(resource.Instance != null) // overlay is immediately available for update
				{
					overlayActive = true;
					resource.Instance.RefreshContent(payload);

					if(openImmediate)
					{
						resource.Instance.OpenImmediate();
					}
					else
					{
						resource.Instance.Open();
					}
				}
				else // overlay is loading for the first time
				{
					prefabPath = m_dict[id].PrefabPath;
				}
			}
			else // overlay has not been used
			{
				ScreenResource resource = FindScreenResource(m_overlays, id);
				
				if(resource != null)
				{
					m_dict.Add(id, resource);
					prefabPath = resource.PrefabPath;
				}
			}
			
			if(overlayActive == false && string.IsNullOrEmpty(prefabPath) == false)
			{	
				AddToLoadingQueue(new ScreenResourceRequest(prefabPath, id, true, payload, false, openImmediate));
			}
		}
	}

	private void OnCloseOverlay(Enum enumType, object parameter)
	{
		OverlayNames overlayName = (OverlayNames)parameter;
		int id = EnumToResourceIndex(overlayName);
		
		if(m_dict.ContainsKey(id))
		{
			ZalnoviaScreenBase overlay = m_dict[id].Instance;
			
			if(overlay != null && overlay.IsOpen == true)
			{
				overlay.Close();
			}
		}
	}

	private void OnCloseUnusedOverlays(Enum enumType, object parameter)
	{
		OverlayNamesClass[] overlays = (OverlayNamesClass[])parameter;
		// used is indexed by position in m_overlays, not by resource index, so the open check
		// below reads the same positions.
		bool[] used = new bool[m_overlays.Length];
		
		// determine which overlays are in the list
		for(int i=0; i<overlays.Length; ++i)
		{
			OverlayNames overlayName = overlays[i].Value;
			int id = EnumToResourceIndex(overlayName);
			
			for(int j=0; j<m_overlays.Length; ++j)
			{
				if(m_overlays[j].ResourceIndex == id) // found it
				{
					used[j] = true;
				}
			}
		}
		
		for(int i=0; i<used.Length; ++i)
		{
			if(used[i] == false)
			{
				if(m_overlays[i].Instance != null && m_overlays[i].Instance.IsOpen == true)
				{
					m_overlays[i].Instance.Close();
				}
			}
		}
	}

	private void OnPrewarm(Enum enumType, object parameter)
	{
		Type type = parameter.GetType();
		
		if(type.IsEnum)
		{
			if(type == typeof(ScreenNames))
			{
				ScreenNames screenName = (ScreenNames)parameter;
				int id = EnumToResourceIndex(screenName);
				ScreenResource resource = FindScreenResource(m_screens, id);
				
				if(resource != null)
				{
					if(resource.Instance == null)
					{
						if(m_dict.ContainsKey(id) == false)
						{
							m_dict.Add(id, resource);
						}
						AddToLoadingQueue(new ScreenResourceRequest(resource.PrefabPath, id, false, null));
					}
				}
			}
			else if(type == typeof(PopupNames))
			{
				PopupNames popupName = (PopupNames)parameter;
				int id = EnumToResourceIndex(popupName);
				ScreenResource resource = FindScreenResource(m_popups, id);
				
				if(resource != null)
				{
					if(resource.Instance == null)
					{
						if(m_dict.ContainsKey(id) == false)
						{
							m_dict.Add(id, resource);
						}
						AddToLoadingQueue(new ScreenResourceRequest(resource.PrefabPath, id, false, null));
					}
				}
			}
			else if(type == typeof(OverlayNames))
			{
				OverlayNames overlayName = (OverlayNames)parameter;
				int id = EnumToResourceIndex(overlayName);
				ScreenResource resource = FindScreenResource(m_overlays, id);
				
				if(resource != null)
				{
					if(resource.Instance == null)
					{
						if(m_dict.ContainsKey(id) == false)
						{
							m_dict.Add(id, resource);
						}
						AddToLoadingQueue(new ScreenResourceRequest(resource.PrefabPath, id, false, null));
					}
				}
			}
			else
			{
				Debug.LogError("Prewarm enum type " + type + " not recognised!");
			}
		}
		else
		{
			Debug.LogError("Prewarm requires an enum as a parameter!");
		}
	}

	//----------------------------------------------------------------------
	/// <summary>
	/// Get the enum counts
	/// </summary>
	//----------------------------------------------------------------------
	private static void CheckEnums()
	{
		if(m_enumsSetup == false)
		{
			// The sizes are cached once per process; they count the enum members including None.
			m_enumsSetup = true;
			m_screenEnumSize = System.Enum.GetValues(typeof(ScreenNames)).Length;
			m_popupEnumSize = System.Enum.GetValues(typeof(PopupNames)).Length;
			m_overlayEnumSize = System.Enum.GetValues(typeof(OverlayNames)).Length;
		}
	}

	private bool m_useExtraChecks = true;
	
	//----------------------------------------------------------------------
	/// <summary>
	/// Initialize this instance.
	/// </summary>
	//----------------------------------------------------------------------
	private void Initialize()
	{
		// Edge case check
		if(Application.isEditor == false)
		{
			m_useExtraChecks = false;
		}

		Init<OverlayNames>(m_overlays);
		Init<ScreenNames>(m_screens);
		Init<PopupNames>(m_popups);
	}
	
	//----------------------------------------------------------------------
	/// <summary>
	/// Extensible function for initializing all the screen resources in
	/// an array specified by the developer in the inspector.
	/// </summary>
	//----------------------------------------------------------------------
	private void Init<T>(ScreenResource[] resourceArr) where T : struct, IConvertible
	{		
		if(typeof(T).IsEnum == false) 
		{
			Debug.LogError("Template must be an enum!");
			return;
		}

		for(int i=0; i<resourceArr.Length; ++i)
		{
			if(resourceArr[i].Prewarm == true)
			{
				ScreenNames screenName = ScreenNames.None;
				PopupNames popupName = PopupNames.None;
				OverlayNames overlayName = OverlayNames.None;
				int id = -1;

				if(TryParse<ScreenNames>(resourceArr[i].ID, ref screenName))
				{
					id = EnumToResourceIndex(screenName);
				}
				else if(TryParse<PopupNames>(resourceArr[i].ID, ref popupName))
				{
					id = EnumToResourceIndex(popupName);
				}
				else if(TryParse<OverlayNames>(resourceArr[i].ID, ref overlayName))
				{
					id = EnumToResourceIndex(overlayName);
				}
				else
				{
					Debug.LogError("Unable to prewarm screen: " + resourceArr[i].ID + " because the enum is undefined!");
					// An undefined ID stops prewarming for the rest of this array, not only this
					// entry.
					return;
				}
				ScreenResourceRequest request = new ScreenResourceRequest(resourceArr[i].PrefabPath, id, false, null);

				// A negative id still produces a request; only the dictionary entry is skipped.
				if(id >= 0 && !m_dict.ContainsKey(id))
				{
					m_dict.Add(id, resourceArr[i]);
				}
				AddToLoadingQueue(request);
			}
		}
	}
	
	public ScreenResource FindScreenResource(ScreenNames? screen, OverlayNames? overlay, PopupNames? popup)
	{
		ScreenResource resource = null;
		
		if(screen != null && screen.HasValue)
		{
			int id = EnumToResourceIndex( screen.Value );
			resource = FindScreenResource(m_screens, id);
		}
		else if(overlay != null && overlay.HasValue)
		{
			int id = EnumToResourceIndex( overlay.Value );
			resource = FindScreenResource(m_overlays, id);
		}
		else if(popup != null && popup.HasValue)
		{
			int id = EnumToResourceIndex( popup.Value );
			resource = FindScreenResource(m_popups, id);
		}
		
		return resource;
	}
	
	private ScreenResource FindScreenResource(ScreenResource[] resourceArr, int resourceIndex)
	{
		string tried = null;
		// In the editor the inspector ID, with spaces removed and lowercased, must also match the
		// enum name; this catches arrays that no longer line up with the regenerated enums.
		if(m_useExtraChecks) // only occurs in editor
		{
			tried = ResourceIndexToEnum(resourceIndex).ToString();
		}

		int count = resourceArr.Length;
		for(int i=0; i<count; ++i)
		{
			ScreenResource resource = resourceArr[i];

			if(resource.ResourceIndex == resourceIndex)
			{
				bool found = true;

				if(m_useExtraChecks) // only occurs in editor
				{
					string resID = resource.ID.Replace(" ", string.Empty).ToLower();
					if(resID != tried.ToLower())
					{
						found = false;
					}
				}

				if(found)
				{
					return resource;
				}
			}
		}

		if(m_useExtraChecks == false)
		{
			tried = ResourceIndexToEnum(resourceIndex).ToString();
		}
		Debug.LogError("ZalnoviaScreenManager: <b>"+ tried +"</b> not found! Try to validate and rebuild enums\n" + 
		               "The expected resource index is <b>" + resourceIndex + "</b>");

		return null; // none found
	}
	
	private ResourceRequest LoadNextAsync()
	{
		ResourceRequest request = null;
		
		// Only requests whose asset has not finished count toward the cap; finished ones stay in
		// the loading queue until ProcessLoadingQueues instantiates them.
		int loadingCount = (from r in m_loadingQueue where r.Asset == null select r).Count();

		if(loadingCount < m_maxActiveLoads && m_awaitingLoadQueue.Count > 0)
		{
			ScreenResourceRequest resourceRequest = m_awaitingLoadQueue[0];
			// The request is started before the entry is moved between queues, so the list holds
			// it until it has been handed to the loading queue.
			request = Resources.LoadAsync(m_awaitingLoadQueue[0].m_path);
			
			resourceRequest.SetAsyncType(request);
			
			m_loadingQueue.Add(resourceRequest);
			m_awaitingLoadQueue.RemoveAt(0);
		}
		
		return request;
	}
	
	private void AddToLoadingQueue(ScreenResourceRequest request)
	{
		if(m_dict.ContainsKey(request.m_resourceIndex)) // resource exists
		{
			// prevent duplicate loading
			if (m_dict[request.m_resourceIndex].LoadRequested)
			{
				if(request.m_openOnLoad == false)
				{
					return;
				}

				// an open request replaces a load already in flight so the asset opens when ready
				int loadingIndex = m_loadingQueue.FindIndex(r => r.m_resourceIndex == request.m_resourceIndex);
				if(loadingIndex >= 0)
				{
					request.SetAsyncType(Resources.LoadAsync(request.m_path));
					m_loadingQueue[loadingIndex] = request;
					GestureController.WaitingForScreens = true;
					return;
				}
			}
			else
			{
				m_dict[request.m_resourceIndex].LoadRequested = true;
			}
		}
		
		bool found = false;
		int foundIndex = -1;
		
		// see if it has not already been requested
		for(int i=0; i<m_awaitingLoadQueue.Count; ++i)
		{
			if(request.m_resourceIndex == m_awaitingLoadQueue[i].m_resourceIndex)
			{
				foundIndex = i;
				found = true;
				break;
			}
		}
		
		if(found == false) // never been requested, add it to the list
		{
			m_awaitingLoadQueue.Add(request);
		}
		else // has been requested previously but was probably requested as a prewarm
		{
			// since we were asked for this same asset again then
			// override the one on the queue if the new request requires instant opening OR payload
			if(m_awaitingLoadQueue[foundIndex].m_openOnLoad == false && request.m_openOnLoad == true || request.m_payload != null)
			{	
				m_awaitingLoadQueue[foundIndex] = request;
			}
		}
		
		// Input is held back while a screen that must open is still queued; ProcessLoadingQueues
		// releases it once both queues are empty.
		if(m_awaitingLoadQueue.Count > 0 && request.m_openOnLoad == true)
		{
			GestureController.WaitingForScreens = true;
		}
	}
	
	private void ProcessLoadingQueues()
	{
		// scan through the loading queue;
		// when the request completes remove it from the request list 
		// and associate it with the screen manager
		
		for(int i=0; i<m_loadingQueue.Count; ++i)
		{
			ScreenResourceRequest resourceRequest = m_loadingQueue[i];

			if(resourceRequest.Asset != null)
			{
				// The index is stepped back after removal so the element that slides into slot i
				// is not skipped.
				m_loadingQueue.RemoveAt(i);
				PrefabLoaded(resourceRequest.Asset, resourceRequest);

				--i;
			}
		}

		// reload the next asset
		if(m_awaitingLoadQueue.Count > 0)
		{
			LoadNextAsync();
		}

		// WaitingForScreens is only cleared here, once both queues are empty, not when each screen
		// finishes.
		if(AllAssetsLoaded == true)
		{
			GestureController.WaitingForScreens = false;
		}
	}
	
	private void PrefabLoaded(UnityEngine.Object prefab, ScreenResourceRequest request)
	{
		// Instances are parented without keeping world position, so the prefab's local
		// RectTransform layout is used as is.
		GameObject prefabInstance = (GameObject)UnityEngine.Object.Instantiate(prefab);
		prefabInstance.transform.SetParent(this.transform, false);
		ZalnoviaScreenBase screen = prefabInstance.GetComponent<ZalnoviaScreenBase>();
		
		if(screen != null)
		{
			// NEED TO FORCE ACTIVE
			// TO ADD TO UPDATE LOOP
			if(screen.gameObject.activeSelf == false)
			{
				Debug.LogWarning("Screen prefab disabled! " + screen.gameObject.name
					+ "\n<b>Activating this gameobject is very slow!</b> Always leave screen prefabs active.");

				screen.gameObject.SetActive(true);
			}

			// Category flags are set from the resource index range, not from which inspector array
			// held the prefab.
			screen.IsPopup = IsPopup(request.m_resourceIndex);
			screen.IsOverlay = IsOverlay(request.m_resourceIndex);
			// IsPopup and IsOverlay come from disjoint ranges, so the !IsOverlay test here never
			// changes the result.
			screen.PopupName = (screen.IsPopup && !screen.IsOverlay) ? (PopupNames)ResourceIndexToEnum(request.m_resourceIndex) : PopupNames.None;
			screen.ScreenName = (!screen.IsPopup && !screen.IsOverlay) ? (ScreenNames)ResourceIndexToEnum(request.m_resourceIndex) : ScreenNames.None;

			if(m_currentScreen != null && screen.IsPopup == false && request.m_isForward == true)
			{
				screen.Source = m_currentScreen.ScreenName;
				screen.SourceObj = (m_currentScreen.ScreenName != ScreenNames.None)? null : m_currentScreen;
			}
			
			m_dict[request.m_resourceIndex].Instance = screen;
			screen.RefreshContent(request.m_payload);
			
			if(request.m_openOnLoad == true)
			{
				if(screen.IsPopup)
				{
					// DefaultSorting is taken from the prefab before RaycastPopupSortingOrder uses
					// it as a floor.
					screen.DefaultSorting = screen.GetLowestSortingOrder();
					RaycastPopupSortingOrder(screen);
				}
				else if(screen.IsOverlay == false)
				{
					CheckForScreenCollision(screen);
				}
				if (request.m_isImmediate)
				{
					screen.OpenImmediate();
				}
				else
				{
					screen.Open();
				}
			}
			else
			{
				// Prewarmed instances are created closed so they can later be opened without
				// loading.
				screen.CloseImmediate();
			}
			
			OnScreenCreated( screen );
		}
	}
	
	//----------------------------------------------------------------------
	/// <summary>
	/// Enum parse helper
	/// </summary>
	//----------------------------------------------------------------------
	public static bool TryParse<T>(string id, ref T result) where T : struct, IConvertible
	{
		// The id must match an enum member name exactly; IsDefined is case sensitive and a null id
		// throws.
		if (System.Enum.IsDefined(typeof(T), id))
		{
			result = (T)System.Enum.Parse(typeof(T), id);
			return true;
		}
		else
		{
			return false;
		}
	}
	
	//----------------------------------------------------------------------
	/// <summary>
	/// The ScreenNames.None enum MUST have a value of 0
	/// The index returned CANNOT fall outside of the index range
	/// BAD  Screens = { {0, None} {1, INVENTORY} -> -1 index out of range
	/// GOOD Screens = { {0, None} {1, INVENTORY} -> 0 in range
	/// 
	/// 
	/// when the manager inits we supply the screen prefab path from each resource
	/// to the resource.Instance.ScreenName
	/// this is set after init because we need to know the index of the resource which
	/// cannot be known at design time
	/// </summary>
	//----------------------------------------------------------------------
	public static int EnumToResourceIndex(ScreenNames enumName)
	{
		if(enumName == ScreenNames.None)
		{
			return -1;
		}
		
		int enumValue = (int)enumName;
		// Screens occupy indices 0..screenCount-2; None (value 0) is excluded by the check above,
		// so value 1 becomes index 0.
		return enumValue-1;
	}
	
	//----------------------------------------------------------------------
	/// <summary>
	/// The PopupNames.None enum MUST have a value of 0
	/// when the manager inits we supply the popup prefab path from each resource
	/// to the resource.Instance.PopupName
	/// this is set after init because we need to know the index of the resource which
	/// cannot be known at design time
	/// 
	/// The index returned CANNOT fall outside of the index range
	/// BAD  Popups = { {0, None} {1, TAP} -> -1 index out of range, 
	///					{0, None} {1, FRICKLE} {2, TAP} -> 2 index out of range
	/// GOOD Popups = { {0, None} {1, TAP} -> 0 in range, 
	///					{0, None} {1, FRICKLE} {2, TAP} -> 2 index in range
	/// </summary>
	//----------------------------------------------------------------------
	public static int EnumToResourceIndex(PopupNames enumName)
	{
		CheckEnums(); // lazy

		if(enumName == PopupNames.None)
		{
			return -1;
		}
		
		int enumValue = (int)enumName;
		// Popup index = value + screenCount - 2, so popups follow the screens with no gap.
		// Example: 5 ScreenNames values (None + 4) put screens at 0..3, and popup value 1 maps to
		// 1 + 5 - 2 = 4.
		return enumValue + m_screenEnumSize - 2;
	}
	
	//----------------------------------------------------------------------
	/// <summary>
	/// The OverlayNames.None enum MUST have a value of 0
	/// when the manager inits we supply the popup prefab path from each resource
	/// to the resource.Instance.PopupName
	/// this is set after init because we need to know the index of the resource which
	/// cannot be known at design time
	/// 
	/// The index returned CANNOT fall outside of the index range
	/// 
	/// more info: there must be no name space collisions between enumToResourceIndex
	/// for example, consider the following two enums:
	/// 
	/// Screens { None, INVENTORY }					// screen manager enum will look like this, -1 has been subtracted
	/// 			{  -1,				 0 }
	/// 
	/// Popups { None, NOTEBOOK, PROFILE }			// screen manager enum will look like this
	/// 			{  -1,		0,	    1 }
	/// 
	/// Overlays { None, NOTEBOOK, PROFILE}			// screen manager enum will look like so
	/// 			{  -1,		0,		1 }  // NOTE THAT RESOURCE INDEXES CANNOT BE THE SAME VALUES TO AVOID LOADING DOUBLES
	/// 
	/// 
	/// 
	/// BAD OVERLAY CASE Overlays { None, ADVERT, INVENTORY} // screen manager enum will look like this
	/// 						  { -1,    0,      1 }	// notice that inventory is the same as screens invetory, can't have a 
	///  															// screen AND an overlay with the same resource index
	///  															// which in this case is the Screens index, ScreenNames.INVENTORY
	/// 
	///  
	///  
	/// GOOD OVERLAY CASE Overlays { None, ADVERT, FRIENDS} // screen manager enum will look like this
	/// 						  { -1,    -1,      1 }	// notice friends is index 1 and ScreenNames::PROLOGUE
	/// indexes are also 1
	/// </summary>
	//----------------------------------------------------------------------
	public static int EnumToResourceIndex(OverlayNames enumName)
	{
		if (enumName == OverlayNames.None)
		{
			return -1;
		}

		CheckEnums(); // lazy

		int enumValue = (int)enumName;
		
		// Overlay index = value + screenCount + popupCount - 3, placing overlays after all popups.
		// Example: 5 ScreenNames (None + 4), 4 PopupNames (None + 3): screens take 0..3, popups
		// 4..6, and overlay value 1 maps to 1 + 5 + 4 - 3 = 7.
		return enumValue + m_screenEnumSize + m_popupEnumSize - 3;
	}

	//----------------------------------------------------------------------
	/// <summary>
	/// get the enum given an index
	/// </summary>
	//----------------------------------------------------------------------
	public static System.Enum ResourceIndexToEnum(int resourceIndex)
	{
		CheckEnums(); // lazy

		if(resourceIndex < 0) // screen NONE
		{
			return ScreenNames.None;
		}
		// The bounds here must match the three EnumToResourceIndex formulas and
		// IsScreen/IsPopup/IsOverlay; changing one without the others sends a name to the wrong
		// category.
		if(resourceIndex < m_screenEnumSize-1) // is screen
		{
			int screenIndex = resourceIndex+1;
			return (ScreenNames)screenIndex;
		}
		else if(resourceIndex < m_screenEnumSize+m_popupEnumSize-2) // is popup
		{
			int popupIndex = resourceIndex-m_screenEnumSize+2;
			return (PopupNames)popupIndex;
		}
		else if(resourceIndex < m_screenEnumSize+m_popupEnumSize+m_overlayEnumSize-3) // is overlay
		{
			int overlayIndex = resourceIndex-m_screenEnumSize-m_popupEnumSize+3;
			return (OverlayNames)overlayIndex;
		}
		
		// An index beyond all three ranges falls back to ScreenNames.None, the same as a negative
		// index.
		return ScreenNames.None;
	}

	//----------------------------------------------------------------------
	/// <summary>
	/// Is the resourceIndex of type screen
	/// </summary>
	//----------------------------------------------------------------------
	public static bool IsScreen(int resourceIndex)
	{
		CheckEnums(); // lazy

		return resourceIndex >= 0 && resourceIndex < m_screenEnumSize-1;
	}


	//----------------------------------------------------------------------
	/// <summary>
	/// Is the resourceIndex of type popup
	/// </summary>
	//----------------------------------------------------------------------
	public static bool IsPopup(int resourceIndex)
	{
		CheckEnums(); // lazy
		
		return resourceIndex >= m_screenEnumSize-1 && resourceIndex < m_screenEnumSize+m_popupEnumSize-2;
	}
	
	//----------------------------------------------------------------------
	/// <summary>
	/// Is the resourceIndex of type overlay
	/// </summary>
	//----------------------------------------------------------------------
	public static bool IsOverlay(int resourceIndex)
	{
		CheckEnums(); // lazy
		
		return resourceIndex >= m_screenEnumSize+m_popupEnumSize-2 && resourceIndex < m_screenEnumSize+m_popupEnumSize+m_overlayEnumSize-3;
	}
	
	/// <summary>
	/// Go to a new screen.
	/// </summary>
	/// <param name="target">Target.</param>
	public static void GoToScreen(ScreenNames target)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, target);
	}
	
	/// <summary>
	/// Go to a new screen.
	/// </summary>
	/// <param name="target">Target.</param>
	public static void GoToScreen(ScreenNames target, ZalnoviaScreenData data)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, new object[2] { target, data });
	}
	
	/// <summary>
	/// Open a popup.
	/// </summary>
	/// <param name="target">Target.</param>
	public static void OpenPopup(PopupNames target)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, target);
	}
	
	/// <summary>
	/// Open a popup.
	/// </summary>
	/// <param name="target">Target.</param>
	public static void OpenPopup(PopupNames target, ZalnoviaPopupData data)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, new object[2] { target, data });
	}

	public static void OpenOverlay(OverlayNames target)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenOverlay, target);
	}
	
	public ZalnoviaScreenBase GetPopup(PopupNames popupName)
	{		
		int id = EnumToResourceIndex(popupName);
		if(m_dict.ContainsKey(id))
		{
			return m_dict[id].Instance;
		}
		return null;
	}
	
	public bool IsPopupOpen(PopupNames popupName)
	{		
		int id = EnumToResourceIndex(popupName);
		if(m_dict.ContainsKey(id))
		{
			// When the entry exists but Instance is null and no load was requested, reading IsOpen
			// on the right-hand side throws.
			if((m_dict[id].Instance == null && m_dict[id].LoadRequested == true)
			   || m_dict[id].Instance.IsOpen == true)
			{
				return true;
			}
		}
		return false;
	}
	
	public bool IsOverlayOpen(OverlayNames overlayName)
	{		
		int id = EnumToResourceIndex(overlayName);
		if(m_dict.ContainsKey(id))
		{
			if(
				(
					(m_dict[id].Instance == null) == true && 
					m_dict[id].LoadRequested == true
				) 
				|| 
				(
					m_dict[id].Instance.IsOpen == true
				)
			)
			{
				return true;
			}
		}
		return false;
	}
	
	public bool IsAnyPopupOpen()
	{		
		for(int i=0; i<m_popups.Length; ++i)
		{
			if(
				(
					(m_popups[i].Instance == null) == true && 
					m_popups[i].LoadRequested == true
				) 
				|| 
				(
					m_popups[i].Instance != null && 
					m_popups[i].Instance.IsOpen == true
				)
			)
			{
				return true;
			}
		}
		return false;
	}
	
	public void CloseAllPopups()
	{
		PopupNames[] popups = (PopupNames[]) System.Enum.GetValues(typeof(PopupNames));

		foreach(PopupNames popupName in popups)
		{
			if(IsPopupOpen(popupName))
			{
				ClosePopup(popupName);
			}
		}
	}


	/// <summary>
	/// Close a Popup.
	/// </summary>
	/// <param name="target">Target.</param>
	public static void ClosePopup(PopupNames target)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ClosePopup, target);
	}


	/// <summary>
	/// Close an overlay.
	/// </summary>
	/// <param name="target">Target.</param>
	public static void CloseOverlay(OverlayNames target)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay, target);
	}
	
	
	//----------------------------------------------------------------------
	/// <summary>
    /// Returns AN Asset of type TMP_FontAsset
    /// </summary>
    //----------------------------------------------------------------------
	public TMP_FontAsset GetLocalisedFont(LanguageCode languageCode)
    {
        TMP_FontAsset fontAsset;

        switch (languageCode)
        {
            case LanguageCode.JA:
                // A font that fails to load leaves the cache field null, so every later call tries
                // Resources.Load again.
                fontAsset = m_japaneseFont != null ? m_japaneseFont : LoadLocalisedFont(Language.settings.m_japaneseFontName, out m_japaneseFont);
                break;
			case LanguageCode.KO:
				fontAsset = m_koreanFont != null ? m_koreanFont : LoadLocalisedFont(Language.settings.m_koreanFontName, out m_koreanFont);
				break;
			case LanguageCode.ZH_CN:
				fontAsset = m_chineseCNFont != null ? m_chineseCNFont : LoadLocalisedFont(Language.settings.m_chineseCNFontName, out m_chineseCNFont);
				break;
			case LanguageCode.ZH_TW:
				fontAsset = m_chineseTWFont != null ? m_chineseTWFont : LoadLocalisedFont(Language.settings.m_chineseTWFontName, out m_chineseTWFont);
				break;
			// Languages not listed return null.
			default:
                fontAsset = null;
				break;
		}

		return fontAsset;
	}

	private TMP_FontAsset LoadLocalisedFont(string fontAssetName, out TMP_FontAsset fontAsset)
	{
		TMP_FontAsset localisedFontAsset = null;

		if(!string.IsNullOrEmpty(fontAssetName))
		{
			// The direct cast throws if an asset with this name exists but is not a TMP_FontAsset.
			TMP_FontAsset tempLocalisedFontAsset = (TMP_FontAsset) Resources.Load(fontAssetName);
			
			if(tempLocalisedFontAsset != null)
			{
				localisedFontAsset = tempLocalisedFontAsset;
			}
			else
			{
				Debug.LogError("No Text Mesh Pro asset found called " + fontAssetName);
			}
		}
		else
		{
			Debug.LogError("No Text Mesh Pro font name found in LocalizationSettings asset");
		}

		fontAsset = localisedFontAsset;
		return localisedFontAsset;
	}

	/// <summary>
	/// Any custom settings for a project
	/// </summary>
	protected virtual void DisplaySettings()
	{
		// This caps a single frame's delta at about 1/15 s, so a long stall advances the game by
		// at most that much.
		Time.maximumDeltaTime = 0.0667f;
	}

	protected virtual void OnScreenCreated( ZalnoviaScreenBase screen )
	{
		EventRouter.Global.RouteEvent( ZalnoviaUIEventCode.ScreenCreated, screen );
	}
}
