/*
 * Extends Unity's Button. After the gate checks, a click first plays the optional sound, then runs
 * the onClick listeners through the base class, and only then performs the configured action. The
 * action's settings are serialised wrapper objects, which SetAction and SetCustomAction replace or
 * change at run time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's button. A click (let through by GestureController) plays its sound, calls the
/// onClick listeners, then does its action: Close or Cancel its screen, invoke its custom events
/// (Custom), or with no action go to its target screen and open its target popup.
/// </summary>
public class ZalnoviaButton : Button
{
    [SerializeField]
    private ButtonActionTypeClass m_actionType = new ButtonActionTypeClass();

    [SerializeField]
    private ScreenNamesClass m_targetScreen = new ScreenNamesClass();

    [SerializeField]
    private PopupNamesClass m_targetPopup = new PopupNamesClass();

    [SerializeField]
    private ButtonClickedEvent m_customEvents = new ButtonClickedEvent();

    /// <summary>
    /// Defaults to None, which plays no sound.
    /// </summary>
    [SerializeField]
    private SoundClipNamesClass m_onClickSound = new SoundClipNamesClass(SoundClipNames.None);

    public ButtonActionType ActionType
    {
        get { return m_actionType.Value; }
        set { m_actionType.Value = value; }
    }

    public SoundClipNames OnClickSound
    {
        get { return m_onClickSound.Value; }
        set { m_onClickSound.Value = value; }
    }

    /// <summary>
    /// A null argument leaves that setting as it was.
    /// </summary>
    public void SetAction(ButtonActionTypeClass actionType, ScreenNamesClass targetScreen, PopupNamesClass targetPopup, ButtonClickedEvent customEvents)
    {
        m_actionType = actionType ?? m_actionType;
        m_targetScreen = targetScreen ?? m_targetScreen;
        m_targetPopup = targetPopup ?? m_targetPopup;
        m_customEvents = customEvents ?? m_customEvents;
    }

    public void SetCustomAction(ButtonClickedEvent customEvents)
    {
        // Changes the Value inside the current action wrapper instead of replacing the wrapper.
        m_actionType.Value = ButtonActionType.Custom;
        m_customEvents = customEvents;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        // A blocked click does nothing at all: no sound, no onClick listeners and no action.
        if (IsActive() == false || interactable == false || GestureController.CanPressButton() == false)
        {
            return;
        }

        if (m_onClickSound.Value != SoundClipNames.None)
        {
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, m_onClickSound.Value);
        }

        // Listeners run before the action, so they run while the screen is still open when the
        // action is Close or Cancel.
        base.OnPointerClick(eventData);

        switch (m_actionType.Value)
        {
            case ButtonActionType.Close:
                // GetComponentInParent also checks this object itself; with no screen at or above
                // the button, the click does nothing more.
                ZalnoviaScreenBase screen = GetComponentInParent<ZalnoviaScreenBase>();
                if (screen != null)
                {
                    screen.Close();
                }
                break;
            case ButtonActionType.Cancel:
                ZalnoviaScreenBase cancelled = GetComponentInParent<ZalnoviaScreenBase>();
                if (cancelled != null)
                {
                    cancelled.Cancel(gameObject);
                }
                break;
            case ButtonActionType.Custom:
                m_customEvents.Invoke();
                break;
            default:
                // Screen and popup are independent. If both are set, GoToScreen is routed before
                // OpenPopup, and if both are None the click only runs the listeners.
                if (m_targetScreen.Value != ScreenNames.None)
                {
                    EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, m_targetScreen.Value);
                }
                if (m_targetPopup.Value != PopupNames.None)
                {
                    EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, m_targetPopup.Value);
                }
                break;
        }
    }
}
