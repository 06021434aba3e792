/*
 * Shows one page dot as on or off. It sets the animator's "On" bool and falls back to toggling the
 * highlight object when no animator is set.
 */
using UnityEngine;

public class F1ScrollRectPageIndicator : MonoBehaviour
{
    [SerializeField] private ZalnoviaAnimatedUI m_animator;
    [SerializeField] private GameObject m_highlightObject;

    public void SetSelected(bool isSelected)
    {
        if (m_animator != null)
        {
            m_animator.SetBool("On", isSelected);
        }
        else if (m_highlightObject != null)
        {
            m_highlightObject.SetActive(isSelected);
        }
    }
}
