using UnityEngine;

/// <summary>
/// A request of ZalnoviaScreenManager to load a screen prefab, with what to do once it is loaded.
/// </summary>
public class ScreenResourceRequest
{
    public readonly string m_path;
    public readonly int m_resourceIndex;
    public readonly bool m_openOnLoad;
    public readonly object m_payload;
    public readonly bool m_isForward;
    public readonly bool m_isImmediate;

    private ResourceRequest m_request;

    public ScreenResourceRequest(string path, int resourceIndex, bool openOnLoad, object payload, bool isForward = true, bool isImmediate = false)
    {
        m_path = path;
        m_resourceIndex = resourceIndex;
        m_openOnLoad = openOnLoad;
        m_payload = payload;
        m_isForward = isForward;
        m_isImmediate = isImmediate;
    }

    /// <summary>
    /// The prefab once the load has finished; null before, and when the path holds nothing.
    /// </summary>
    public Object Asset
    {
        get { return m_request != null && m_request.isDone ? m_request.asset : null; }
    }

    public void SetAsyncType(ResourceRequest request)
    {
        m_request = request;
    }
}
