/*
 * Intro screen hooks: PickupHeadset acts only on its first call, firing the intro animation
 * trigger when one is set and advancing Game.FTUE; the other two start and stop the ringing
 * ambient loop.
 */
using UnityEngine;

public class FTUEIntroScreenHelper : MonoBehaviour
{
    [SerializeField] ZalnoviaAnimatedUI m_animatedUi;

    bool m_pressedHeadset;

    public void PickupHeadset()
    {
        if (m_pressedHeadset)
        {
            return;
        }

        m_pressedHeadset = true;

        if (m_animatedUi != null)
        {
            m_animatedUi.SetTrigger("OlivaIntro");
        }

        Game.FTUE.Next();
    }

    public void StartRingingSFXLoop()
    {
        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayAmbient, new object[] { "Phone_Call_Loop", 1f, 1f, false, false });
    }

    public void StopRingingSFXLoop()
    {
        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.StopAmbient, new object[] { "Phone_Call_Loop", 1f, 1f, false, false });
    }
}
