using System;

/// <summary>
/// A subscription made with EventRouter.Subscribe; Dispose unsubscribes its handler.
/// </summary>
public class RouterSubscription : IDisposable
{
    private Action m_unsubscribe;

    public RouterSubscription(Action unsubscribe)
    {
        m_unsubscribe = unsubscribe;
    }

    public void Dispose()
    {
        m_unsubscribe?.Invoke();
        m_unsubscribe = null;
    }
}
