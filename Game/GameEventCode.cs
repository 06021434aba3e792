/// <summary>
/// Events of the game's server requests
/// </summary>
public enum GameEventCode
{
    Network_RequestStarted              = 0,
    Network_RequestSucceeded            = 1,
    Network_RequestRetried              = 2,
    Network_RequestFailed               = 3,
    Network_BootSyncFailed              = 4,
}
