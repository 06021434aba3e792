using UnityEngine;

/// <summary>
/// A row of a scroll list: the list sets its index, and the row shows the entry at that index.
/// </summary>
public class ZalnoviaScrollerItem : MonoBehaviour
{
    [SerializeField]
    protected ZalnoviaText m_itemText;

    private int m_index;

    public int Index
    {
        get { return m_index; }
        set
        {
            m_index = value;
            OnIndexChanged(value);
        }
    }

    protected virtual void OnIndexChanged(int index)
    {
    }
}
