/// <summary>
/// Stages of the connection to the REST API
/// </summary>
public enum RESTAPIConnectionState
{
    /// <summary>
    /// Unknown is 0, so a fresh field starts outside every stage.
    /// </summary>
    Unknown                         = 0,
    Factory                         = 1,
    Register                        = 2,
    Login                           = 3,
    Refresh                         = 4,
    Access                          = 5,
}
