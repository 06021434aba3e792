using UnityEngine.UI;

/// <summary>
/// The game's UI image.
/// </summary>
public class ZalnoviaImage : Image
{
}
