using UnityEngine;

public partial class UIBottomBar
{
    /// <summary>
    /// Where the swipe under way began: the pointer position when the button went down.
    /// </summary>
    private Vector3 inputPosition;
}
