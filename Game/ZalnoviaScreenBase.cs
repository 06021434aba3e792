/*
 * Narrows the untyped refresh payload to a screen-data type T: a payload that is null or of
 * another type leaves m_data null and skips OnDataReceived.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

#region Generic Base
// Generic version of the ZalnoviaScreenBase
public class ZalnoviaScreenBase<T> : ZalnoviaScreenBase where T : ZalnoviaScreenData
{
    protected T m_data;

    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);
        // m_data is replaced on every refresh, so a mismatched payload also discards earlier data.
        m_data = payload as T;

        if (HasData)
        {
            OnDataReceived(m_data);
        }
    }

    protected virtual void OnDataReceived(T data)
    {
    }

    public bool HasData
    {
        get
        {
            return (m_data != null);
        }
    }
}
#endregion Generic Base
