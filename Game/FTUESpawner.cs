/*
 * Spawns an FTUEUI prefab beside this object in Awake and configures it from this component's
 * Inspector fields: up to four dialog text keys, whether the user has an action to perform, an
 * optional custom-tagged input blocker, tap-to-skip visibility, and the finish callback. The
 * dialog copies this object's layout, so this object's rect decides where the dialog appears. A
 * custom skip action is wired in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;

public class FTUESpawner : MonoBehaviour
{
	[SerializeField, Header("Settings")]
	LocalisationKeysClass m_text1 = null, m_text2 = null, m_text3 = null, m_text4 = null;
	[SerializeField]
	bool m_userHasActionToPerform = false, m_disableTapToSkip = false;

	[SerializeField, Header("Input Blocker")]
	bool m_showInputBlocker = false;
	[SerializeField]
	string m_inputBlockerTag = null;

	[SerializeField, Header("Events")]
	Button.ButtonClickedEvent m_tapToSkipCustomAction = null;
	[SerializeField]
	UnityEvent m_onFinished = null;

	//----- DONT TOUCH ANYTHING BELOW -----//

	[SerializeField, HideInInspector]
	FTUEUI Prefab = null;

    // Spawned Objects
    FTUEUI instance = null;
    Texture2D m_texture = null;

	// Children
	public UIFTUEDialog FTUEDialog { get { return instance.FTUEDialog; } }

	/// <summary>
	/// Copies pivot, anchors, position and size, leaving rotation and scale untouched.
	/// </summary>
	void MatchRectTransforms(RectTransform from, RectTransform to)
	{
		to.pivot = from.pivot;
		to.anchorMin = from.anchorMin;
		to.anchorMax = from.anchorMax;
		to.anchoredPosition = from.anchoredPosition;
		to.sizeDelta = from.sizeDelta;
	}

    void Awake()
	{
        // Spawn blocker
	    instance = Instantiate<FTUEUI>(Prefab, transform.parent);
        // Placed directly after this object among its siblings, so it draws above it.
        instance.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);

        // The instantiated blocker needs to be resized to the screen size and force it's parent anchor preset so it doesn't get resized later on
        RectTransform instanceRT = instance.GetComponent<RectTransform>();
        instanceRT.anchorMin = Vector2.zero;
        instanceRT.anchorMax = Vector2.one;

        // Match rect transforms
        MatchRectTransforms(GetComponent<RectTransform>(), instance.FTUEDialog.GetComponent<RectTransform>());

		instance.FTUEDialog.Texts = new LocalisationKeysClass[] { m_text1, m_text2, m_text3, m_text4 };
		instance.FTUEDialog.UserHasActionToPerform = m_userHasActionToPerform;
		instance.FTUEDialog.m_OnFinished = m_onFinished;

		// The tag is set, which runs the blocker's Setup at once, before the blocker object is
		// activated below.
		if (m_showInputBlocker == true)
		{
			instance.InputBlocker.SetCustomTag(m_inputBlockerTag);
		}

		instance.InputBlocker.gameObject.SetActive(m_showInputBlocker);
		instance.TapToSkip.SetActive(!m_disableTapToSkip);
	}

	void Start()
	{
		// The skip button's action is replaced only when the event has Inspector-set listeners;
		// listeners added at runtime are not counted.
		if (m_tapToSkipCustomAction != null && m_tapToSkipCustomAction.GetPersistentEventCount() != 0)
		{
			ZalnoviaButton zalnoviaButton = instance.TapToSkip.GetComponent<ZalnoviaButton>();
			zalnoviaButton.SetCustomAction(m_tapToSkipCustomAction);
        }
    }
}
