using UnityEngine;

/// <summary>
/// Gives a frosted UI panel a blurred copy of the screen behind it. The copy is taken from the
/// rendered frame; nothing is rendered here, so CaptureBlur has no frame to copy.
/// </summary>
public class UIScreenShotBlur : MonoBehaviour
{
    public void CaptureBlur()
    {
    }
}
