/*
 * Presents one tutorial step on a canvas drawn through the UI camera. The step stored by SetStep
 * drives the dialog texts, an input blocker that can darken or cover the screen, a tap-to-skip
 * object, the text box position and a gesture hint shown after a short delay. SetStep must come
 * before Show, ShowGesture or PositionDialogueOnScreen, because they read the stored step without
 * a null check. Hide reverses the blocker and raycaster and stops a pending gesture. Animator
 * parameters such as "Visible" and "GestureVisible" control what is seen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FTUEUI : MonoBehaviour
{
	[SerializeField]
	private Canvas m_canvas;
	[SerializeField]
	private GraphicRaycaster m_canvasRaycaster;
	[SerializeField]
	private FTUEInputBlocker m_inputBlocker;
	[SerializeField]
	private UIFTUEDialog m_dialog;
	[SerializeField]
	private GameObject m_tapToSkip;
	[SerializeField]
	private RectTransform m_textBox;
	[SerializeField]
	private ZalnoviaAnimatedUI m_animator;

	[Header("Gestures")]
	[SerializeField]
	private AlignWithUITag m_gesturesParent;
	[SerializeField]
	private GameObject m_gestureTap;
	[SerializeField]
	private GameObject m_gestureTapAction;
	[SerializeField]
	private GameObject m_gestureSwipe;
	[SerializeField]
	private GameObject m_gesturePinch;
	[SerializeField]
	private GameObject m_gestureTapScreen;

	private FTUEStepConfig m_currentStep;
	private Coroutine m_gestureCoroutine;

	/// <summary>
	/// Holds the handles returned by the global router for the network offline and online
	/// subscriptions made in Awake.
	/// </summary>
	private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

	public FTUEInputBlocker InputBlocker { get { return m_inputBlocker; } }

	public UIFTUEDialog FTUEDialog { get { return m_dialog; } }

	public GameObject TapToSkip { get { return m_tapToSkip; } }

	public RectTransform TextBox { get { return m_textBox; } }

	private void Awake()
	{
		m_canvas.renderMode = RenderMode.ScreenSpaceCamera;
		m_canvas.worldCamera = UICameraController.Camera;

		m_subscriptions.Add(EventRouter.Global.Subscribe(OnGameOffline, MultiplayerEventCode.NetworkOffline));
		m_subscriptions.Add(EventRouter.Global.Subscribe(OnGameOnline, MultiplayerEventCode.NetworkOnline));
	}

	private void OnGameOffline()
	{
		// The canvas is toggled only while a step is stored. Nothing here clears the step except
		// SetStep(null), so after the first step these handlers keep toggling the canvas.
		if (m_currentStep != null)
		{
			m_canvas.enabled = false;
		}
	}

	private void OnGameOnline()
	{
		if (m_currentStep != null)
		{
			m_canvas.enabled = true;
		}
	}

	public void SetStep(FTUEStepConfig step)
	{
		m_currentStep = step;
	}

	public void Show()
	{
		if (m_currentStep.TextFirst)
		{
		}
		if (m_currentStep.ActionFirst)
		{
		}

		// hasInputBlocker counts only a tag target. The blocker object is also activated by the
		// darken or whole-screen flags below.
		bool hasInputBlocker = !string.IsNullOrEmpty(m_currentStep.InputBlockerUITag);
		bool hasTexts = m_currentStep.Texts.Length > 0;
		FTUEDialog.Texts = m_currentStep.Texts;
		FTUEDialog.UserHasActionToPerform = m_currentStep.UserHasActionToPerform;
		FTUEDialog.Show();

		m_animator.SetBool("Visible", hasTexts);
		m_canvasRaycaster.enabled = true;

		m_inputBlocker.gameObject.SetActive(hasInputBlocker || m_currentStep.InputBlockerDarken || m_currentStep.BlockEntireScreen);
		m_inputBlocker.ShouldDarken(m_currentStep.InputBlockerDarken);
		// The blocker target is chosen in a fixed order: the blocking tag, then the non-blocking
		// darken tag, then a full-screen cover. For example, a step with both tags set targets
		// InputBlockerUITag.
		if (!string.IsNullOrEmpty(m_currentStep.InputBlockerUITag))
		{
			m_inputBlocker.SetCustomTag(m_currentStep.InputBlockerUITag);
		}
		else if (!string.IsNullOrEmpty(m_currentStep.NonBlockerUITagDarken))
		{
			m_inputBlocker.SetCustomTag(m_currentStep.NonBlockerUITagDarken);
		}
		else if(m_currentStep.BlockEntireScreen || m_currentStep.InputBlockerDarken)
		{
			m_inputBlocker.CoverScreen();
		}

		if(m_currentStep.BlockEntireScreen)
		{
			m_inputBlocker.BlockWholeScreen(true);
		}

		// Tap-to-skip depends only on the tag and the action flag. A darken-only step with no
		// required action still shows it.
		TapToSkip.SetActive(!hasInputBlocker && !m_currentStep.UserHasActionToPerform);

		PositionDialogueOnScreen();
	}

	public void UpdateCharacterAnim(FTUEStepConfig step)
	{
		// All character triggers are reset first so that a trigger left pending by an earlier step
		// cannot fire alongside the new one.
		m_animator.ResetTrigger("CharacterInside");
		m_animator.ResetTrigger("CharacterOutside");
		m_animator.ResetTrigger("NoCharacter");
		m_animator.ResetTrigger("ReFuel");

		// A step without texts sets no character trigger at all.
		if (step.Texts == null || step.Texts.Length == 0)
			return;

		if (step.CharacterType == EFTUECharacterType.InsideTextBox)
		{
			m_animator.SetTrigger("CharacterInside");
		}
		else if(step.CharacterType == EFTUECharacterType.OutsideTextBox)
		{
			m_animator.SetTrigger("CharacterOutside");
		}
		else if(step.CharacterType == EFTUECharacterType.ReFuel)
		{
			m_animator.SetTrigger("ReFuel");
		}
		else
		{
			m_animator.SetTrigger("NoCharacter");
		}
	}

	public void Hide(bool keepDialog)
	{
		// With keepDialog true the box stays visible, and the flag is also passed to the dialog.
		// The blocker, raycaster and gesture are hidden either way.
		if (!keepDialog)
		{
			m_animator.SetBool("Visible", false);
		}

		m_animator.SetBool("GestureVisible", false);
		m_dialog.Hide(keepDialog);

		m_inputBlocker.gameObject.SetActive(false);
		m_inputBlocker.DeactivateBgImage();
		m_canvasRaycaster.enabled = false;

		// Stopping the delayed coroutine keeps a gesture from appearing after the step is hidden.
		if(m_gestureCoroutine != null)
		{
			StopCoroutine(m_gestureCoroutine);
		}
	}

	public void DelayedShowGesture()
	{
		if(m_currentStep != null && m_currentStep.UIGesture != EFTUEGestureType.None)
		{
			m_gestureCoroutine = StartCoroutine(DelayedShowGestureCoroutine());
		}
	}

	IEnumerator DelayedShowGestureCoroutine()
	{
		yield return new WaitForSeconds(0.5f);
		ShowGesture();
	}

	void ShowGesture()
	{
		EFTUEGestureType type = m_currentStep.UIGesture;
		string uiTag = m_currentStep.InputBlockerUITag;
		// IsStepVisible is checked when the gesture is about to appear, because the step may have
		// been hidden during the half-second wait.
		if (type == EFTUEGestureType.None || Game.FTUE.IsStepVisible == false)
		{
			m_animator.SetBool("GestureVisible", false);
			return;
		}

		// The angle rotates the tap-action object around z: TapUp 0, TapLeft 90, TapDown 180,
		// TapRight -90. Every other type leaves it at 0.
		float angle = 0;
		switch (type)
		{
			case EFTUEGestureType.TapUp: angle = 0; break;
			case EFTUEGestureType.TapLeft: angle = 90; break;
			case EFTUEGestureType.TapDown: angle = 180; break;
			case EFTUEGestureType.TapRight: angle = -90; break;
		}
		m_gestureTapAction.transform.localEulerAngles = new Vector3(0, 0, angle);
		
		m_gestureSwipe.SetActive(type == EFTUEGestureType.Swipe);
		m_gesturePinch.SetActive(type == EFTUEGestureType.Pinch);
		m_gestureTap.SetActive(type == EFTUEGestureType.TapDown || type == EFTUEGestureType.TapUp || type == EFTUEGestureType.TapRight || type == EFTUEGestureType.TapLeft);
		m_gestureTapScreen.SetActive(type == EFTUEGestureType.TapScreen);

		// With a tag, the gesture group is aligned to that UI element. Without one, it is reset to
		// the origin of its parent.
		if(!string.IsNullOrEmpty(uiTag))
		{
			m_gesturesParent.SetCustomTag(uiTag);
		}
		else
		{
			m_gesturesParent.ClearTag();
			m_gesturesParent.transform.localPosition = Vector3.zero;
		}

		if (m_gestureCoroutine != null) {
			StopCoroutine(m_gestureCoroutine);
		}

		m_animator.SetBool("GestureVisible", true);
	}

	private void PositionDialogueOnScreen()
	{
		var boxAnchor = m_currentStep.UIAnchor;
		var boxPivot = new Vector2(0.5f, 0.5f);
		TextBox.anchorMin = boxAnchor;
		TextBox.anchorMax = boxAnchor;
		// The vertical pivot follows the anchor so the box stays on screen. For an anchor y of
		// 0.05 the pivot y is 0 and the box rises from the bottom edge. At 0.95 the pivot is 1 and
		// the box hangs from the top. Anything between stays centred. Setting anchoredPosition to
		// zero then places the pivot exactly on the anchor.
		if (boxAnchor.y <= 0.1f)
		{
			boxPivot.y = 0;
		}
		else if (boxAnchor.y >= 0.9f)
		{
			boxPivot.y = 1;
		}
		TextBox.pivot = boxPivot;
		TextBox.anchoredPosition = Vector2.zero;
	}

	public void UpdateText()
	{
		// The new text is loaded before MessageStarted is signalled.
		m_dialog.UpdateText();
		m_dialog.MessageStarted();
	}

	public void HideUI()
	{
		m_dialog.HideUI();
	}

	public void MessageFinished()
	{
		m_dialog.MessageFinished();
	}

	public void MessageStarted()
	{
		m_dialog.MessageStarted();
	}
}
