/*
 * Drives a safety-car banner through animator flags. "On" follows Game.Race.OnSafetyCarChanged,
 * and IsCommentaryVisible follows the commentary show and hide events. The flag starts off at
 * transition in, and the race handler is removed at transition out only if a race still exists.
 */
using UnityEngine;

public class UIRaceHUDSafetyCarOverlay : ZalnoviaScreenBase
{
    [SerializeField]
    private ZalnoviaTextPro m_text;

    [SerializeField]
    private ZalnoviaAnimatedUI m_animator;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        OnSafetyCarChanged(false);
        m_text.text = "<sprite=5> " + Game.Localise(LocalisationKeys.RACE_SAFETY_CAR_OUT);

        SubscribeToEvent(OnReceivedCommentary, MultiplayerEventCode.ShowCommentary);
        SubscribeToEvent(OnHideCommentary, MultiplayerEventCode.HideCommentary);

        // Added on each transition in; the matching removal is in OnWillTransitionOut.
        Game.Race.OnSafetyCarChanged += OnSafetyCarChanged;
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        if(Game.Race != null)
        {
            Game.Race.OnSafetyCarChanged -= OnSafetyCarChanged;
        }
    }

    private void OnSafetyCarChanged(bool isOut)
    {
        m_animator.SetBool("On", isOut);
    }

    private void OnReceivedCommentary()
    {
        m_animator.SetBool("IsCommentaryVisible", true);
    }

    private void OnHideCommentary()
    {
        m_animator.SetBool("IsCommentaryVisible", false);
    }
}
