/*
 * Shows one crate slot, chosen by m_slotIndex, from the CrateManager's record for that slot. About
 * every half second, Refresh reads the record, sets the icon, series label and timer, and picks a
 * display state. UpdateState then fires the matching animator trigger, but only when that state
 * differs from the last one it fired. SetWillTransition and PlayTransitionIn push transition
 * states through the same path, and the next Refresh replaces them with the record's state. A
 * click opens an unlocked crate, or otherwise the info popup for the slot.
 */
using System;
using TMPro;
using UnityEngine;

public class UICrateSlot : MonoBehaviour
{
    /// <summary>
    /// Each member has an animator trigger of the same name in UpdateState. WillTransisitonIn fires
    /// the trigger spelled "WillTransitionIn".
    /// </summary>
    enum State
    {
        Empty,
        Ready,
        Unlocking,
        Locked,
        Unlockable,
        WillTransisitonIn,
        TransitionIn
    }

    [SerializeField]
    private CountdownTimer m_timer             = null;
    [SerializeField]
    private GameObject     m_topBar            = null;
    [SerializeField]
    private GameObject     m_hurryPrice        = null;
    [SerializeField]
    private ZalnoviaTextPro   m_hurryPriceLabel   = null;
    [SerializeField]
    private ZalnoviaImage     m_buttonImage       = null;
    [SerializeField]
    private UICrateIcon    m_crateIcon         = null;
    [SerializeField]
    private ZalnoviaTextPro   m_seriesName        = null;
    [SerializeField]
    private ZalnoviaTextPro   m_timeToUnlockLocked= null;
    [SerializeField]
    private ZalnoviaTextPro   m_timeToUnlockUnlockable = null;
    [SerializeField]
    private ZalnoviaAnimatedUI m_animator         = null;
    public int m_slotIndex;
    /// <summary>
    /// Seconds since the last Refresh. Update resets it once it reaches 0.5, so Refresh runs about
    /// every half second and at most once per frame.
    /// </summary>
    private float m_updateTimer = 0;

    private State m_currentState;
    /// <summary>
    /// Both states start at the enum default, Empty, so a slot that is empty on its first Refresh
    /// fires no trigger.
    /// </summary>
    private State m_lastState;
    private Crate.Type m_crateType = Crate.Type.None;
    public Crate.Type CrateType => m_crateType;

    /// <summary>
    /// Mirrors the animator's IsFTUECrate bool, so SetBool is called only when the record's flag
    /// changes.
    /// </summary>
    private bool IsFTUECrate;

    private void Update()
    {
        if (isActiveAndEnabled)
        {
            m_updateTimer += Time.deltaTime;
            if (m_updateTimer >= 0.5f)
            {
                m_updateTimer = 0;
                Refresh();
            }
        }
    }

    /// <summary>
    /// With no record in the slot, the click does nothing, not even the button sound. Otherwise the
    /// sound and SelectCrateSlot are routed first. Then an unlocked crate opens at once, and any
    /// other crate shows the info popup for this slot index.
    /// </summary>
    public void OnClick()
    {
        var record = ZalnoviaSingleton<CrateManager>.Get.GetCrateRecordInSlot(m_slotIndex);
        if (record != null)
        {
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.DefaultButtonPress);
            EventRouter.Global.RouteEvent(MultiplayerEventCode.SelectCrateSlot);

            if (record.Unlocked)
            {
                ZalnoviaSingleton<CrateManager>.Get.OpenCrate(record);
            }
            else
            {
                ZalnoviaScreenManager.OpenPopup(PopupNames.CrateInfoPopup, new UICrateInfoPopup.Data(m_slotIndex));
            }
        }
    }

    public void Refresh()
    {
        CrateRecord record = ZalnoviaSingleton<CrateManager>.Get.GetCrateRecordInSlot(m_slotIndex);

        if (record == null)
        {
            m_currentState = State.Empty;
            // For an empty slot, both the icon and m_crateType get the raw value -1 rather than a
            // named type.
            m_crateIcon.CrateType = m_crateType = (Crate.Type)(-1);
            m_seriesName.enabled = false;
        }
        else
        {
            m_seriesName.enabled = true;
            m_timer.TargetDate = record.ExpiryDate;
            m_crateIcon.CrateType = m_crateType = record.Type;
            if (record.Crate != null)
            {
                if(record.IsFTUECrate)
                    m_seriesName.text = string.Empty;
                else
                    m_seriesName.text = "S" + record.Crate.Series;
            }
            else
            {
                m_seriesName.text = string.Empty;
            }

            if (IsFTUECrate != record.IsFTUECrate)
            {
                m_animator.SetBool("IsFTUECrate", record.IsFTUECrate);
                IsFTUECrate = record.IsFTUECrate;
            }

            // The order of checks matters. Unlocked wins over IsUnlocking. A crate that is neither
            // is Unlockable only while no crate at all is unlocking; otherwise it is Locked.
            // Unlocking writes the rush cost, and the other two write the unlock time into their
            // own label.
            if (record.Unlocked)
            {
                m_currentState = State.Ready;
            }
            else if (record.IsUnlocking)
            {
                m_currentState = State.Unlocking;
                m_hurryPriceLabel.text = record.RushCost.ToString();
            }
            else if (ZalnoviaSingleton<CrateManager>.Get.NumUnlocking == 0)
            {
                m_currentState = State.Unlockable;
                record.SetUnlockTime(m_timeToUnlockUnlockable);
            }
            else
            {
                m_currentState = State.Locked;
                record.SetUnlockTime(m_timeToUnlockLocked);
            }
        }

        UpdateState();
    }

    private void UpdateState()
    {
        // An unchanged state fires nothing, which lets Refresh call this every half second.
        if (m_lastState == m_currentState)
            return;

        switch (m_currentState)
        {
            case State.Empty:
                m_animator.SetTrigger("Empty");
                break;
            case State.Ready:
                m_animator.SetTrigger("Ready");
                break;
            case State.Unlocking:
                m_animator.SetTrigger("Unlocking");
                break;
            case State.Locked:
                m_animator.SetTrigger("Locked");
                break;
            case State.Unlockable:
                m_animator.SetTrigger("Unlockable");
                break;
            case State.WillTransisitonIn:
                m_animator.SetTrigger("WillTransitionIn");
                break;
            case State.TransitionIn:
                m_animator.SetTrigger("TransitionIn");
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Recorded only after a trigger fires. An unknown state throws above and leaves the last
        // state as it was.
        m_lastState = m_currentState;
    }


    /// <summary>
    /// Transition states last only until the next Refresh sets the state from the record. Because
    /// that state differs from the transition state, its trigger fires again then.
    /// </summary>
    public void SetWillTransition()
    {
        m_currentState = State.WillTransisitonIn;
        UpdateState();
    }

    public void PlayTransitionIn()
    {
        m_currentState = State.TransitionIn;
        UpdateState();
    }

    /// <summary>
    /// Advances the tutorial only while it is running; otherwise the call does nothing.
    /// </summary>
    public void TriggerNextFtueStep()
    {
        if (Game.FTUE.IsFtueRunning)
        {
            EventRouter.Global.RouteEvent(MultiplayerEventCode.FTUENext);
        }
    }
}
