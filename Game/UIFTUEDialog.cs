/*
 * Drives a first-time-user-experience dialog that reveals a list of localised messages one at a
 * time through an animated text component and an animator. Show drops empty keys, resets the index
 * and displays the first message, and each Next or NextText call displays the next one. Once the
 * last message is on screen, a further Next hands control to Game.FTUE. The flags isShown,
 * m_keepDialog and m_inputBlocked are shared by Show, Hide and Next, so a Hide(true) lets the next
 * Show reuse the open window without replaying its entry animation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UIFTUEDialog : MonoBehaviour
{    
    /// <summary>
    /// Names of the animator parameters this dialog sets; each must match a parameter in the
    /// assigned animator controller.
    /// </summary>
    private class AnimationStrings
    {
        public const string BlinkTapToContinue = "BlinkTapToContinue";
        public const string NextMessage = "NextMessage";
        public const string MessageIn = "MessageIn";
        public const string MessageOut = "MessageOut";
        public const string Visible = "DialogVisible";
        public const string HoldOnNext = "HoldOnNext";
        public const string ForceDisplayMsg = "ForceDisplayMsg";
    }

    [SerializeField]
    private ZalnoviaAnimatedUI m_animator = null;
    [SerializeField]
    private UIAnimatedText m_animatedText = null;
    [SerializeField]
    private GameObject m_tapToContinue = null;
    [SerializeField]
    private GameObject m_interactionBlocker = null;
    [SerializeField]
    private bool m_userHasActionToPerform = false;
    [RoboRyanTron.SearchableEnum.SearchableEnum]
    [SerializeField]
    private LocalisationKeysClass[] m_text = null;
    [SerializeField]
    public UnityEvent m_OnFinished = null;
    [SerializeField]
    public UnityEvent m_OnFinishedShowing = null;

    /// <summary>
    /// Set by MessageStarted and cleared by MessageFinished; while true, Next ignores taps, except
    /// to force-display text that is still animating.
    /// </summary>
    public bool m_inputBlocked = false;

    public bool UserHasActionToPerform
    {
        get { return m_userHasActionToPerform; }
        set { m_userHasActionToPerform = value; }
    }

    public LocalisationKeysClass[] Texts
    {
        get { return m_text; }
        set { m_text = value; }
    }

    /// <summary>
    /// Index of the next message AdvanceText will display; it equals m_text.Length once the last
    /// message is on screen.
    /// </summary>
    private int m_index = 0;
    /// <summary>
    /// Makes m_OnFinishedShowing fire once per Show; it is reset at the start of Show.
    /// </summary>
    private bool m_didFireFinalEvent = false;

    public int CurrentIndex
    {
        get { return m_index; }
    }

    public void Show()
    {
        // Blocks Next until MessageFinished is called.
        MessageStarted();

        // Clears any MessageOut still pending from an earlier Hide, so it cannot close the window
        // that is being opened.
        m_animator.ResetTrigger(AnimationStrings.MessageOut);

        List<LocalisationKeysClass> _nonEmptyTexts = new List<LocalisationKeysClass>();

        // Entries with the key None are dropped, so [A, None, B] becomes [A, B]; this list is
        // written back to m_text, and later indexing only sees real messages.
        foreach (LocalisationKeysClass item in m_text)
        {
            if (item.Value != LocalisationKeys.None)
            {
                _nonEmptyTexts.Add(item);
            }
        }

        m_didFireFinalEvent = false;
        m_tapToContinue.SetActive(false);
        // Show the animated FTUE window
        m_animator.SetBool(AnimationStrings.Visible, _nonEmptyTexts.Count > 0);

        if (_nonEmptyTexts.Count > 0)
        {
            m_index = 0;
            m_text = _nonEmptyTexts.ToArray();
            // The entry animation plays only when the window is not already shown and the last
            // Hide did not ask to keep it.
            if (!isShown && !m_keepDialog)
            {
                m_animator.SetTrigger(AnimationStrings.MessageIn);
            }
            AdvanceText();
            isShown = true;
        }
        else
        {
            // With nothing to show, both events fire at once, and the flag stops Update from
            // firing OnFinishedShowing a second time.
            if(this.m_OnFinished != null)
            {
                m_OnFinished.Invoke();

            }
            m_didFireFinalEvent = true;
            if(this.m_OnFinishedShowing != null)
            {
                m_OnFinishedShowing.Invoke();
            }
        }
    }

    /// <summary>
    /// isShown tracks whether MessageIn has played without a matching MessageOut; m_keepDialog
    /// holds the last argument given to Hide.
    /// </summary>
    private bool isShown = false;
    private bool m_keepDialog = false;

    public void Hide(bool keepDialog)
    {
        // Completes any text reveal in progress so the message is not left half drawn.
        m_animatedText.Skip();

        m_keepDialog = keepDialog;
        // Keeping the dialog holds the animator on its next-message state; AdvanceText releases
        // HoldOnNext when the next message is shown.
        if (keepDialog)
        {
            m_animator.SetBool(AnimationStrings.HoldOnNext, true);
            m_animator.SetTrigger(AnimationStrings.NextMessage);
        }
        else
        {
            if(isShown)
            {
                m_animator.SetTrigger(AnimationStrings.MessageOut);
                isShown = false;
            }
        }
    }

    public void HideUI()
    {
        // Only clears the visibility bool; isShown is left unchanged.
        m_animator.SetBool(AnimationStrings.Visible, false);
    }

    public void Next()
    {
        if (!enabled)
        {
            return;
        }

        if (m_text.Length == 0)
        {
            return;
        }
        // A tap while text is still revealing asks the animator to show the whole message instead
        // of advancing. This check comes before the input block, so it works even while input is
        // blocked.
        if (m_animatedText.IsAnimating)
        {
            m_animator.SetTrigger(AnimationStrings.ForceDisplayMsg);
            return;
        }
        if (m_inputBlocked)
        {
            return;
        }

        // With three messages, m_index is 1 after Show. Two Next calls show messages two and three
        // and leave it at 3, and the following tap reaches the FTUE branch.
        if (m_index < m_text.Length)
        {
            m_animator.SetTrigger(AnimationStrings.NextMessage);
            AdvanceText();
        }
        else if (m_index == m_text.Length && !m_userHasActionToPerform && Game.FTUE.IsReadyForNext)
        {
            // Goto to next part of FTUE                
            Game.FTUE.IsReadyForNext = false;
            // The ready flag is cleared just before this call, so a repeated tap cannot advance
            // the FTUE again until the flag is set once more.
            Game.FTUE.Next();
        }
    }

    /// <summary>
    /// A lighter alternative to Next: it skips the reveal directly, and it advances without the
    /// input-block check or the NextMessage trigger.
    /// </summary>
    public void NextText()
    {
        if (m_animatedText.IsAnimating)
        {
            m_animatedText.Skip();
        }
        else if (m_index < m_text.Length)
        {
            AdvanceText();
        }
    }

    /// <summary>
    /// Returns the abbreviated name of the local player car at driverIndex, or an empty string when
    /// there is no race, no car list or no such car.
    /// </summary>
    private string GetDriverName(int driverIndex)
    {
        ClientCar car = Game.Race == null || Game.Race.Cars == null ?
            null :
            Game.Race.Cars.GetLocalPlayerCar(driverIndex);

        return car != null? car.DriverNameAbbreviated : string.Empty;
    }

    private void Update()
    {
        // The prompt is only switched on here; Show and AdvanceText switch it off when a new
        // message starts.
        if (!m_tapToContinue.activeInHierarchy)
        {
            // Only enable tap to continue for animations that require user input
            bool showTapToContinue = !m_userHasActionToPerform && !m_animatedText.IsAnimating;

            if (showTapToContinue)
            {
                m_tapToContinue.SetActive(true);
            }
        }

        // Fires after the last message has fully revealed, unlike m_OnFinished, which AdvanceText
        // fires as soon as that message starts.
        if(!m_didFireFinalEvent && !m_animatedText.IsAnimating && m_index >= m_text.Length)
        {
            m_didFireFinalEvent = true;
            if(m_OnFinishedShowing != null)
            {
                m_OnFinishedShowing.Invoke();
            }
        }
    }

    private void AdvanceText()
    {
        // Bounds guard; an empty m_text also returns here.
        if (m_index >= m_text.Length)
        {
            return;
        }
        if (m_text.Length > 0)
        {
            // The two local driver names are passed as arguments to Localise along with the
            // message key.
            string text = ZalnoviaText.Localise(m_text[m_index].Value, GetDriverName(0), GetDriverName(1));
            m_tapToContinue.SetActive(false);
            m_animatedText.UpdateText(text);
        }

        ++m_index;
        // When the last message is shown and the player has an action to perform, the interaction
        // blocker is turned off so the player can reach the UI behind it.
        bool autoHide = m_index == m_text.Length && m_userHasActionToPerform;

        if (autoHide && m_interactionBlocker != null)
        {
            m_interactionBlocker.SetActive(false);
        }

        
        if(m_index == m_text.Length)
        {
            // Optional event execution when the last message is shown
            if (m_OnFinished != null)
            {
                m_OnFinished.Invoke();
            }
        }
        

        // Release the hold so the animator can carry on with the next message
        if (m_keepDialog)
        {
            m_animator.SetBool(AnimationStrings.HoldOnNext, false);
        }
    }

    public void UpdateText()
    {
        m_animatedText.Display();
    }

    /// <summary>
    /// Re-enables Next and passes the end of the message on to the animated text.
    /// </summary>
    public void MessageFinished()
    {
        m_inputBlocked = false;
        m_animatedText.MessageFinished();
    }

    public void MessageStarted()
    {
        m_inputBlocked = true;
        m_animatedText.MessageStarted();
    }
}
