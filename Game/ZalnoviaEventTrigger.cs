using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the touch controls: receives the pointer events of its rect. Subclasses override the
/// events they act on and call the base.
/// </summary>
public class ZalnoviaEventTrigger : MonoBehaviour
{
    [Serializable]
    public class AdvancedSettings
    {
        /// <summary>
        /// Lets a press through while another finger is pressing (no press interval).
        /// </summary>
        public bool m_allowMultitouch;
    }

    [SerializeField]
    protected AdvancedSettings m_advanced = new AdvancedSettings();

    public virtual void OnPointerDown(PointerEventData eventData)
    {
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
    }
}
