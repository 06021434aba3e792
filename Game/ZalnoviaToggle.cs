using UnityEngine.UI;

/// <summary>
/// The game's UI toggle (settings and race strategy options).
/// </summary>
public class ZalnoviaToggle : Toggle
{
}
