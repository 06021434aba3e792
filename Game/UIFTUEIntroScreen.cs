/*
 * Intro screen of the first-time flow. The skip button is hidden on every entry, the terms open in
 * the external browser, and accepting them raises the multiplayer FTUE start event on the global
 * router.
 */
using UnityEngine;

public class UIFTUEIntroScreen : ZalnoviaScreenBase
{
    [Header("FTUE Intro Screen")]
    [SerializeField]
    private GameObject m_skipButton;
    
    //--------------------------------------------------
    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        m_skipButton.SetActive(false);
    }

    //--------------------------------------------------
    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();
    }

    //--------------------------------------------------
    public void ShowTerms()
    {
        Application.OpenURL("http://www.studio.example/terms-of-service/");
    }

    //--------------------------------------------------
    public void AcceptTerms()
    {
        EventRouter.Global.RouteEvent(MultiplayerEventCode.FTUEStart);
    }

    //--------------------------------------------------
    public void SkipFTUE()
    {
    }
}
