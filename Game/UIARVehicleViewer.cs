/*
 * Runs an AR screen where the user scans for a surface, taps to place a car model, drags to spin
 * it, steps its scale and livery, and saves or shares a screenshot. Entering the screen closes the
 * top, bottom and player bars, turns on the AR device and the AR_MODE shader keyword; leaving
 * reverses each of these. Update moves the prompts along: the scan prompt gives way to the
 * placement prompt once a tracked plane appears, and that gives way to the button callouts once
 * the car is placed. A screenshot first requests storage permission, then saves, then shows a
 * preview whose share or dismiss buttons bring the controls back.
 */
using System;
using System.Collections.Generic;
using QuaroLia;
using GoogleARCore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Handles placing the car model in the AR environment.
/// </summary>
public partial class UIARVehicleViewer : ZalnoviaScreenBase
{
	/// <summary>
	/// Size of the point-cloud object pool built once the screen has transitioned in; each pooled
	/// object starts inactive.
	/// </summary>
	[SerializeField]
	private uint m_numPointsToShow = 100;

	/// <summary>
	/// Degrees of yaw per pixel of horizontal drag. The rotation is negated, so dragging right
	/// turns the car by a negative angle.
	/// </summary>
	[SerializeField]
	private float m_dragGain = 1f;

	[SerializeField]
	private GameObject m_pointCloudPrefab;

	[SerializeField]
	private List<GameObject> m_pointCloudObjects;

	[SerializeField]
	private GameObject m_placeCar;

	[SerializeField]
	private GameObject m_scanRoom;

	[SerializeField]
	private GameObject m_exitARMode;

	[SerializeField]
	private GameObject m_buttonCallouts;

	[SerializeField]
	private GameObject m_scaleDownButton;

	[SerializeField]
	private GameObject m_scaleUpButton;

	[SerializeField]
	private GameObject m_photoWatermark;

	[SerializeField]
	private GameObject m_screenshotPreview;

	[SerializeField]
	private ZalnoviaRawImage m_screenshotTexture;

	/// <summary>
	/// Used as the placed car itself: it is activated, moved, rotated and scaled directly, not
	/// instantiated.
	/// </summary>
	[SerializeField]
	private GameObject m_carPrefab;

	[SerializeField]
	private bool m_enableDebugRender;

	/// <summary>
	/// Ordered scale steps indexed by m_currentCarScaleIndex. The index is clamped to the list
	/// bounds, so the list needs at least one entry.
	/// </summary>
	[SerializeField]
	private List<float> m_carScales;

	[SerializeField]
	private MeshRenderer m_bodyMesh;

	/// <summary>
	/// Livery cycle order. Index 0 always shows the user's custom livery, whichever team is stored
	/// there.
	/// </summary>
	[SerializeField]
	private List<Team> m_teamOrder;

	[SerializeField]
	private CarLivery m_userLivery;

	[SerializeField]
	private ZalnoviaText m_teamName;

	private List<DetectedPlane> m_allPlanes = new List<DetectedPlane>();

	public Camera m_arCamera;

	private int m_currentCarScaleIndex;

	private bool isDragging;

	private Vector3 previousDragPos = new Vector3(0f, 0f, 0f);

	private string screenshotFilename = string.Empty;

	private int m_currentLiveryIndex;

	/// <summary>
	/// Seconds a touch has been held off the UI. A move only becomes a drag after 0.5 s, and the
	/// value resets when a single tap is released.
	/// </summary>
	private float m_touchTime;

	private bool m_arReady;

	/// <summary>
	/// Latches after the first tracked plane, so the placement prompt is shown only once.
	/// </summary>
	private bool m_planeDetected;

	private bool m_hasCarBeenPlaced;

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();
		ZalnoviaScreenManager.CloseOverlay(OverlayNames.TopBar);
		ZalnoviaScreenManager.CloseOverlay(OverlayNames.BottomBar);
		ZalnoviaScreenManager.CloseOverlay(OverlayNames.PlayerBar);
		m_arCamera = Game.ARCamera;
		Game.ARCoreDevice.SetActive(true);
		Session.GetTrackables(m_allPlanes);
		m_scanRoom.SetActive(true);
		m_arReady = true;
		Shader.EnableKeyword("AR_MODE");
		// Starts at the middle step. With 5 scales, 2.5 rounds to 2. With 3 scales, 1.5 rounds to
		// 2, which is the largest step.
		m_currentCarScaleIndex = Mathf.RoundToInt(m_carScales.Count / 2f);
		UpdateCurrentScale();
		UpdateCurrentLivery();
	}

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);
	}

	public override void OnHasTransitionedIn()
	{
		base.OnHasTransitionedIn();
		if (m_pointCloudPrefab != null)
		{
			m_pointCloudObjects = new List<GameObject>();
			for (int i = 0; i < m_numPointsToShow; i++)
			{
				GameObject item = UnityEngine.Object.Instantiate(m_pointCloudPrefab);
				m_pointCloudObjects.Add(item);
				item.SetActive(false);
			}
		}
		Game.Get.SetFramerate();
	}

	public override void OnWillTransitionOut()
	{
		base.OnWillTransitionOut();
		Game.ARCoreDevice.SetActive(false);
		ZalnoviaScreenManager.OpenOverlay(OverlayNames.TopBar);
		ZalnoviaScreenManager.OpenOverlay(OverlayNames.BottomBar);
		ZalnoviaScreenManager.OpenOverlay(OverlayNames.PlayerBar);
		Shader.DisableKeyword("AR_MODE");
		Game.Get.SetFramerate();
	}

	private void Update()
	{
		if (!m_arReady)
		{
			return;
		}
		// Raycasts the pointer against the UI so that touches landing on any UI element are
		// ignored for placement and rotation.
		PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
		pointerEventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		List<RaycastResult> raycastResults = new List<RaycastResult>();
		EventSystem.current.RaycastAll(pointerEventData, raycastResults);
		if (Input.touchCount > 0 && raycastResults.Count == 0)
		{
			Touch touch = Input.GetTouch(0);
			m_touchTime += Time.deltaTime;
			// Releasing a single tap either ends a drag or, when the hit test finds a point,
			// places the car there. The first placement also activates the car and swaps the
			// placement prompt for the button callouts.
			if (touch.phase == TouchPhase.Ended && touch.tapCount == 1)
			{
				if (isDragging)
				{
					isDragging = false;
				}
				else if (DoHitTest(Input.mousePosition, out Vector3 hitPosition))
				{
					if (!m_hasCarBeenPlaced)
					{
						m_carPrefab.SetActive(true);
						m_placeCar.SetActive(false);
						m_buttonCallouts.SetActive(true);
						m_hasCarBeenPlaced = true;
					}
					m_carPrefab.transform.position = hitPosition;
				}
				m_touchTime = 0f;
			}
			else if (touch.phase == TouchPhase.Moved && m_hasCarBeenPlaced)
			{
				Vector3 dragPosition = Input.mousePosition;
				if (!isDragging)
				{
					if (m_touchTime > 0.5f)
					{
						isDragging = true;
					}
				}
				else
				{
					float deltaX = dragPosition.x - previousDragPos.x;
					m_carPrefab.transform.Rotate(new Vector3(0f, 0f - deltaX * m_dragGain, 0f), Space.Self);
				}
				previousDragPos = dragPosition;
			}
		}
		// The plane list is refreshed every frame, whether or not a touch happened.
		Session.GetTrackables(m_allPlanes);
		for (int i = 0; i < m_allPlanes.Count; i++)
		{
			if (!m_planeDetected && m_allPlanes[i].TrackingState == TrackingState.Tracking)
			{
				m_planeDetected = true;
				ShowPlacementPrompt();
			}
		}
	}

	/// <summary>
	/// Both outcomes open a one-button popup and hide the watermark. Success continues to the
	/// preview. Failure restores the exit and callout buttons directly, because no preview will be
	/// shown to dismiss.
	/// </summary>
	private void OnPhotoComplete(bool success)
	{
		if (success)
		{
			UIConfirmPopup.Data savedPopupData = new UIConfirmPopup.Data(ZalnoviaCore.Localise("AR_SCREENSHOT_SAVED_TITLE"), ZalnoviaCore.Localise("AR_SCREENSHOT_SAVED_MESSAGE"));
			savedPopupData.SetOneButton(isOneButton: true);
			ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, savedPopupData);
			m_photoWatermark.SetActive(false);
			PreviewScreenshot();
			return;
		}
		UIConfirmPopup.Data failedPopupData = new UIConfirmPopup.Data(ZalnoviaCore.Localise("AR_SCREENSHOT_FAILED_TITLE"), ZalnoviaCore.Localise("AR_SCREENSHOT_FAILED_MESSAGE"));
		failedPopupData.SetOneButton(isOneButton: true);
		ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, failedPopupData);
		m_photoWatermark.SetActive(false);
		m_exitARMode.SetActive(value: true);
		m_buttonCallouts.SetActive(value: true);
	}

	/// <summary>
	/// Reads the saved file back using the name stored in screenshotFilename. The 700x1000 size is
	/// only a starting size, because LoadImage resizes the texture to match the image.
	/// </summary>
	private void PreviewScreenshot()
	{
		string path = ZalnoviaCore.GetPictureStorageDirectory() + "/" + screenshotFilename;
		byte[] data = System.IO.File.ReadAllBytes(path);
		Texture2D texture2D = new Texture2D(700, 1000);
		texture2D.LoadImage(data);
		m_screenshotTexture.texture = texture2D;
		m_screenshotPreview.SetActive(value: true);
	}

	/// <summary>
	/// Shares the same saved file, then closes the preview and restores the exit button and
	/// callouts.
	/// </summary>
	public void ShareScreenshot()
	{
		string path = ZalnoviaCore.GetPictureStorageDirectory() + "/" + screenshotFilename;
		Prime31.EtceteraAndroid.shareImageWithNativeShareIntent(path, ZalnoviaCore.Localise("AR_SCREENSHOT_SHARE"));
		m_screenshotPreview.SetActive(value: false);
		m_exitARMode.SetActive(value: true);
		ShowButtonCallouts();
	}

	public void OnToggleLiveryRight()
	{
		m_currentLiveryIndex++;
		UpdateCurrentLivery();
	}

	public void OnToggleLiveryLeft()
	{
		m_currentLiveryIndex--;
		UpdateCurrentLivery();
	}

	/// <summary>
	/// Wraps the index at both ends: left from 0 goes to Count-1, and right from Count-1 goes to 0.
	/// Index 0 uses the user's livery material and the custom title. Any other index uses that
	/// team's palette material and name.
	/// </summary>
	private void UpdateCurrentLivery()
	{
		if (m_currentLiveryIndex < 0)
		{
			m_currentLiveryIndex = m_teamOrder.Count - 1;
		}
		if (m_currentLiveryIndex >= m_teamOrder.Count)
		{
			m_currentLiveryIndex = 0;
		}
		string liveryName = string.Empty;
		if (m_currentLiveryIndex == 0)
		{
			m_bodyMesh.material = m_userLivery.FinalMaterial;
			liveryName = ZalnoviaText.Localise(LocalisationKeys.AR_CUSTOM_CAR_TITLE);
		}
		else
		{
			m_bodyMesh.material = Game.Palette.TeamMaterial(m_teamOrder[m_currentLiveryIndex]);
			liveryName = TeamInfo.GetTeamName(m_teamOrder[m_currentLiveryIndex]);
		}
		m_teamName.text = liveryName;
	}

	public void OnScaleUp()
	{
		// Scaling clamps at the ends rather than wrapping as liveries do.
		m_currentCarScaleIndex = Math.Min(m_carScales.Count - 1, m_currentCarScaleIndex + 1);
		UpdateCurrentScale();
	}

	public void OnScaleDown()
	{
		m_currentCarScaleIndex = Math.Max(0, m_currentCarScaleIndex - 1);
		UpdateCurrentScale();
	}

	/// <summary>
	/// Hides the down button at the first step and the up button at the last, so a one-entry list
	/// hides both.
	/// </summary>
	private void UpdateCurrentScale()
	{
		float scale = m_carScales[m_currentCarScaleIndex];
		m_carPrefab.transform.localScale = new Vector3(scale, scale, scale);
		m_scaleDownButton.SetActive(m_currentCarScaleIndex != 0);
		m_scaleUpButton.SetActive(m_currentCarScaleIndex != m_carScales.Count - 1);
	}

	/// <summary>
	/// Hides the controls and shows the watermark before asking for permission. OnPhotoComplete
	/// undoes this, or ShareScreenshot or DismissScreenshot does it after a preview.
	/// </summary>
	public void OnScreenshot()
	{
		m_buttonCallouts.SetActive(value: false);
		m_photoWatermark.SetActive(value: true);
		m_exitARMode.SetActive(value: false);
		CheckForStoragePermissions();
	}

	private void ShowPlacementPrompt()
	{
		m_scanRoom.SetActive(value: false);
		m_placeCar.SetActive(value: true);
	}

	private void ShowButtonCallouts()
	{
		m_placeCar.SetActive(value: false);
		m_buttonCallouts.SetActive(value: true);
	}

	public void DismissScreenshot()
	{
		m_exitARMode.SetActive(value: true);
		m_screenshotPreview.SetActive(value: false);
		m_buttonCallouts.SetActive(value: true);
	}

	/// <summary>
	/// On resume, re-checks camera permission because it may have changed while the app was paused.
	/// </summary>
	private void OnApplicationPause(bool bPaused)
	{
		if (!bPaused)
		{
			CheckForCameraPermissions();
		}
	}

	/// <summary>
	/// Only while still scanning (AR ready, no plane yet) does the scan prompt follow the
	/// permission state. Otherwise nothing changes.
	/// </summary>
	private void CheckForCameraPermissions()
	{
		bool hasCameraPermission = ZalnoviaCore.HasCameraPermissions();
		if (m_arReady && !m_planeDetected)
		{
			m_scanRoom.SetActive(hasCameraPermission);
		}
	}

	/// <summary>
	/// The result arrives later through the callback, which passes on whether every requested
	/// permission was granted.
	/// </summary>
	private void CheckForStoragePermissions()
	{
		AndroidPermissionsManager.RequestPermission("android.permission.WRITE_EXTERNAL_STORAGE").ThenAction(delegate(AndroidPermissionsRequestResult grantResult)
		{
			OnPermissionGranted(grantResult.IsAllGranted);
		});
	}

	/// <summary>
	/// A denial is reported as a failed photo. On grant, a timestamp-based name is stored before
	/// saving, because the preview and share paths read the same field afterwards.
	/// </summary>
	public void OnPermissionGranted(bool isGranted)
	{
		if (!isGranted)
		{
			OnPhotoComplete(success: false);
			return;
		}
		screenshotFilename = "FormulaRacing_" + DateTime.Now.Ticks;
		ZalnoviaCore.SaveScreenshotToPhotoAlbum(screenshotFilename, 0, delegate
		{
			OnPhotoComplete(success: true);
		});
	}
}
