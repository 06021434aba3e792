/*
 * Base scroller item: SetIndex stores the index given by SpawnItems and returns whether the item
 * is shown and counted. This version always returns true.
 */
using UnityEngine;

public class F1ScrollRectItem : MonoBehaviour, IItemEventListener
{
    private int m_index;

    private bool m_isSelected;

    public virtual bool SetIndex(int index)
    {
        m_index = index;
        return true;
    }

    public int Index
    {
        get { return m_index; }
        set { m_index = value; }
    }

    public bool IsSelected
    {
        get { return true; }
    }

    public void ToggleExpanded() { }

    public virtual void ToggleSelected() { m_isSelected = !m_isSelected; }
}
