/*
 * Tapping the background sends a GoToScreen event for the race screen.
 */
using UnityEngine;

public class UIFootageCaptureScreen : ZalnoviaScreenBase
{

    public void OnTapBackground()
    {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
    }
}
