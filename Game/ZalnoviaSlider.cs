using UnityEngine.UI;

/// <summary>
/// The game's UI slider (progress bars, settings).
/// </summary>
public class ZalnoviaSlider : Slider
{
}
