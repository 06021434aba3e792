// Stand-in for Unity's engine (UnityEngine.RectTransform): the transform of a UI element, a
// rectangle placed by anchors in its parent's rectangle. The anchored position is kept in the
// local position (measured from the anchor reference point), so both stay in step; a change of
// size or anchors calls OnRectTransformDimensionsChange on the object's UI behaviours and sets
// hasChanged. No layout is run: the parent's rectangle is whatever its own values give.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_sizeDelta = new Vector2(100f, 100f);
        Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        [NonSerialized] bool m_hasChanged;

        public bool hasChanged
        {
            get { return m_hasChanged; }
            set { m_hasChanged = value; }
        }

        Rect ParentRect()
        {
            return m_parent is RectTransform parent ? parent.rect : Rect.zero;
        }

        /// <summary>
        /// The point of the parent's rectangle the anchored position is measured from.
        /// </summary>
        Vector2 AnchorReference()
        {
            Rect parent = ParentRect();
            float x = m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x;
            float y = m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y;
            return new Vector2(parent.x + parent.width * x, parent.y + parent.height * y);
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 local = localPosition;
                return new Vector2(local.x, local.y) - AnchorReference();
            }
            set
            {
                Vector2 position = AnchorReference() + value;
                localPosition = new Vector3(position.x, position.y, localPosition.z);
                m_hasChanged = true;
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                Vector2 position = anchoredPosition;
                return new Vector3(position.x, position.y, localPosition.z);
            }
            set
            {
                Vector2 position = AnchorReference() + new Vector2(value.x, value.y);
                localPosition = new Vector3(position.x, position.y, value.z);
                m_hasChanged = true;
            }
        }

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { SetLayout(value, m_anchorMax, m_pivot, m_sizeDelta); }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { SetLayout(m_anchorMin, value, m_pivot, m_sizeDelta); }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
            set { SetLayout(m_anchorMin, m_anchorMax, value, m_sizeDelta); }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { SetLayout(m_anchorMin, m_anchorMax, m_pivot, value); }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(m_sizeDelta.x * m_pivot.x, m_sizeDelta.y * m_pivot.y); }
            set
            {
                Vector2 offset = value - offsetMin;
                Vector2 position = anchoredPosition + new Vector2(offset.x * (1f - m_pivot.x), offset.y * (1f - m_pivot.y));
                sizeDelta = m_sizeDelta - offset;
                anchoredPosition = position;
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(m_sizeDelta.x * (1f - m_pivot.x), m_sizeDelta.y * (1f - m_pivot.y)); }
            set
            {
                Vector2 offset = value - offsetMax;
                Vector2 position = anchoredPosition + new Vector2(offset.x * m_pivot.x, offset.y * m_pivot.y);
                sizeDelta = m_sizeDelta + offset;
                anchoredPosition = position;
            }
        }

        /// <summary>
        /// The rectangle in local space, around the pivot.
        /// </summary>
        public Rect rect
        {
            get
            {
                Rect parent = ParentRect();
                float width = parent.width * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x;
                float height = parent.height * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y;
                return new Rect(-m_pivot.x * width, -m_pivot.y * height, width, height);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect parent = ParentRect();
            Vector2 delta = m_sizeDelta;
            if (axis == Axis.Horizontal)
            {
                delta.x = size - parent.width * (m_anchorMax.x - m_anchorMin.x);
            }
            else
            {
                delta.y = size - parent.height * (m_anchorMax.y - m_anchorMin.y);
            }
            sizeDelta = delta;
        }

        /// <summary>
        /// Fills the array with the rectangle's corners in world space: bottom left, top left, top
        /// right, bottom right.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        /// <summary>
        /// Anchors, pivot and size change with the anchored position held where it was.
        /// </summary>
        void SetLayout(Vector2 min, Vector2 max, Vector2 pivot, Vector2 size)
        {
            bool dimensionsChanged = min != m_anchorMin || max != m_anchorMax || size != m_sizeDelta;
            Vector3 anchored = anchoredPosition3D;
            m_anchorMin = min;
            m_anchorMax = max;
            m_pivot = pivot;
            m_sizeDelta = size;
            anchoredPosition3D = anchored;
            if (dimensionsChanged && gameObject != null && gameObject.activeInHierarchy)
            {
                foreach (UIBehaviour behaviour in GetComponents<UIBehaviour>())
                {
                    if (behaviour.isActiveAndEnabled)
                    {
                        EngineHost.Send(behaviour, "OnRectTransformDimensionsChange");
                    }
                }
            }
        }
    }
}
