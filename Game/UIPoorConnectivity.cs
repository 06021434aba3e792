/*
 * Keeps this object active only while Game.IsGoodConnection is false. It checks once at Start and
 * again on each ConnectionQualityChange event, which keeps arriving while the object is inactive
 * and lets it turn itself back on. The subscription is disposed on destroy.
 */
using UnityEngine;

public class UIPoorConnectivity : MonoBehaviour
{
    private RouterSubscription m_routerSubscription;

    private void Start()
    {
        m_routerSubscription = EventRouter.Global.Subscribe(Refresh, MultiplayerEventCode.ConnectionQualityChange);

        Refresh();
    }

    private void OnDestroy()
    {
        m_routerSubscription.Dispose();
        m_routerSubscription = null;
    }

    private void Refresh()
    {
        gameObject.SetActive(!Game.IsGoodConnection);
    }
}
