using UnityEngine.UI;

/// <summary>
/// The game's scroll view.
/// </summary>
public class ZalnoviaScrollRect : ScrollRect
{
    /// <summary>
    /// The direction a scroller runs in (tooltips use it for the side they open on).
    /// </summary>
    public enum ScrollerType
    {
        Vertical,
        Horizontal,
    }
}
