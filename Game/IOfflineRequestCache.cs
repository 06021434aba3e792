/// <summary>
/// Keeps requests of its kind while offline; the backend asks it whether to queue each request it
/// claims.
/// </summary>
public interface IOfflineRequestCache
{
    bool IsOfflineRequest(RESTAPIRequest request);
    bool ShouldQueue(RESTAPIRequest request);
    RESTAPIRequest GetCurrentRequest(RESTAPIRequest request);
    void RemoveFromCache(RESTAPIRequest request);
}
