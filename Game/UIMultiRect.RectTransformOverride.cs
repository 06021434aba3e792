/*
 * Gives UIMultiRect.RectTransformOverride public Vector3 fields for anchored position, local
 * rotation and local scale.
 */
using UnityEngine;

public partial class UIMultiRect
{
    public partial class RectTransformOverride
    {
        public Vector3 m_anchoredPosition3D;
        public Vector3 m_localRotation;
        public Vector3 m_localScale;
    }
}
