/// <summary>
/// Events of the screen system, routed through EventRouter.Global
/// </summary>
public enum ZalnoviaUIEventCode
{
    /// <summary>
    /// Every member has an explicit value, so reordering or adding members does not shift the
    /// others; a new member needs its own unused number, and 17 is the next free one.
    /// </summary>
    Back                                = 0,
    CloseOverlay                        = 1,
    ClosePopup                          = 2,
    CloseUnusedOverlays                 = 3,
    FindUITag                           = 4,
    GoToScreen                          = 5,
    HapticFeedback                      = 6,
    OnHasTransitionedIn                 = 7,
    OnWillTransitionIn                  = 8,
    OpenOverlay                         = 9,
    OpenPopup                           = 10,
    Prewarm                             = 11,
    RaycastAndBack                      = 12,
    RefreshContent                      = 13,
    ScreenCreated                       = 14,
    ScreenOpened                        = 15,
    ToggleHUDWidget                     = 16,
}
