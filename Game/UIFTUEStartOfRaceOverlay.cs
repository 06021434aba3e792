/*
 * Start-of-race tutorial overlay: its button is activated one second after the transition in
 * finishes, and StartRace routes the FTUEStartRace event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIFTUEStartOfRaceOverlay : ZalnoviaScreenBase
{
    [SerializeField] private GameObject m_button;
    public void StartRace()
    {
        EventRouter.Global.RouteEvent(MultiplayerEventCode.FTUEStartRace);
    }

    public override void OnHasTransitionedIn()
    {
        base.OnHasTransitionedIn();

        Debug.LogError("transitioned in");

        StartCoroutine(delayedCreateButton());
    }

    private IEnumerator delayedCreateButton()
    {
        yield return new WaitForSeconds(1f);

        m_button.SetActive(true);
    }
}
