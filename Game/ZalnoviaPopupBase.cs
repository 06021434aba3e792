using UnityEngine;

/// <summary>
/// Base of the popups: shows the title and body of its data and closes on confirm, cancel or back.
/// </summary>
public class ZalnoviaPopupBase<T> : ZalnoviaScreenBase<T> where T : ZalnoviaPopupData
{
    [SerializeField]
    private ZalnoviaText m_title;

    [SerializeField]
    private ZalnoviaText m_body;

    protected override void OnDataReceived(T data)
    {
        base.OnDataReceived(data);

        if (m_title != null)
        {
            m_title.text = data.Title;
        }
        if (m_body != null)
        {
            m_body.text = data.Body;
        }
    }

    public virtual void Confirm(GameObject source)
    {
        Close();
    }
}
