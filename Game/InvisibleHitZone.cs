using UnityEngine.UI;

/// <summary>
/// A graphic that draws nothing and only catches touches (raycasts) over its rect.
/// </summary>
public class InvisibleHitZone : Graphic
{
}
