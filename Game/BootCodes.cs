/// <summary>
/// Stages of the boot sequence, routed as persistent events
/// </summary>
public enum BootCodes
{
    BOOT_DebugPanelInitialized          = 0,
    BOOT_PlatformInitialized            = 1,
    BOOT_GameInitialized                = 2,
    BOOT_GameStarted                    = 3,
}
