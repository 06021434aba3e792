/*
 * Shows race commentary in the HUD. On transition in it subscribes to the show and hide events and
 * hides any leftover comment. OnReceivedCommentary drops comments that are not allowed on the
 * first or the final lap.
 */
using System;
using UnityEngine;

public class UIRaceHUDCommentaryOverlay : ZalnoviaScreenBase
{
    [SerializeField]
    private UICommentary m_uiCommentary;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        SubscribeToEvent(OnReceivedCommentary, MultiplayerEventCode.ShowCommentary);
        SubscribeToEvent(OnHideCommentaryAndFeedback, MultiplayerEventCode.HideCommentary);
        m_uiCommentary.Hide();

    }

    private void OnHideCommentaryAndFeedback(Enum enumvalue, object payload)
    {
        m_uiCommentary.Hide();
    }

    private void OnReceivedCommentary(Enum enumvalue, object payload)
    {
        // The payload is an object array holding the comment and then its row string; any other
        // shape throws on these casts.
        var commentaryAndRow = (object[])payload;
        var commentary = (CommentaryComment)commentaryAndRow[0];
        var commentRow = (string)commentaryAndRow[1];
        
        if(!commentary.CanAppearOnFirstLap && Game.Race.HighestLap == 1)
        {
            return;
        }

        if (!commentary.CanAppearOnFinalLap && Game.Race.IsFinalLap)
        {
            return;
        }

        m_uiCommentary.Display(commentary, commentRow);
    }
}
