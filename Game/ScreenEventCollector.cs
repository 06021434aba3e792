using UnityEngine;

/// <summary>
/// Collects the actions of the ZalnoviaRapidActionButtons below it for a screen: a press starts an
/// action (if the collector lets it), repeats it while held, reports its pressure and ends it.
/// Screens that take rapid actions derive from it and override what they act on.
/// </summary>
public class ScreenEventCollector : MonoBehaviour
{
    /// <summary>
    /// Whether the action may start; only while the collector is active and enabled.
    /// </summary>
    public virtual bool RapidActionStart(RapidActionType actionType, string customAction, GameObject source)
    {
        return isActiveAndEnabled;
    }

    public virtual void RapidAction(RapidActionType actionType, string customAction, GameObject source)
    {
    }

    public virtual void RapidActionPressure(RapidActionType actionType, float pressure, string customAction, GameObject source)
    {
    }

    public virtual void RapidActionEnd(RapidActionType actionType, string customAction, GameObject source)
    {
    }
}
