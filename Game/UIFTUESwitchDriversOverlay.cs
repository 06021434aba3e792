/*
 * Shows a speech bubble when this tutorial overlay opens and hides it when a SwitchDriver event is
 * routed, using the base class's subscription list.
 */
using UnityEngine;

public class UIFTUESwitchDriversOverlay : ZalnoviaScreenBase
{
    [SerializeField] private GameObject m_speechBubble;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        m_speechBubble.gameObject.SetActive(true);

        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(onSwitchDrivers, MultiplayerEventCode.SwitchDriver));
    }

    private void onSwitchDrivers()
    {
        m_speechBubble.gameObject.SetActive(false);
    }
}
