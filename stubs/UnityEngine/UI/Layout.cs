// Stand-in for Unity's UI (UnityEngine.UI: LayoutGroup, HorizontalLayoutGroup,
// VerticalLayoutGroup, LayoutRebuilder, CanvasScaler, GraphicRaycaster, RectMask2D):
// holders of their settings. No layout is computed, no scaling applied and nothing is masked;
// GraphicRaycaster finds the raycast-target graphics of its canvas under a point, taking the
// world x/y of the UI as screen pixels (a screen-space canvas at scale 1 placed at the origin of
// the screen).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing: the stand-in runs no layout.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] float m_MatchWidthOrHeight;

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }

        public float matchWidthOrHeight
        {
            get { return m_MatchWidthOrHeight; }
            set { m_MatchWidthOrHeight = value; }
        }
    }

    public class GraphicRaycaster : UIBehaviour
    {
        static readonly List<GraphicRaycaster> s_raycasters = new List<GraphicRaycaster>();

        protected override void OnEnable()
        {
            base.OnEnable();
            s_raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            s_raycasters.Remove(this);
            base.OnDisable();
        }

        internal static void RaycastAll(PointerEventData eventData, List<RaycastResult> results)
        {
            foreach (GraphicRaycaster raycaster in s_raycasters.ToArray())
            {
                raycaster.Raycast(eventData.position, results);
            }
        }

        /// <summary>
        /// Adds the graphics of this canvas (not of canvases nested in it) that are under the
        /// point; depth is their drawing order, later on top.
        /// </summary>
        void Raycast(Vector2 point, List<RaycastResult> results)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled)
            {
                return;
            }
            var corners = new Vector3[4];
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int depth = 0; depth < graphics.Length; depth++)
            {
                Graphic graphic = graphics[depth];
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || graphic.rectTransform == null || graphic.canvas != canvas)
                {
                    continue;
                }
                graphic.rectTransform.GetWorldCorners(corners);
                float xMin = Mathf.Min(corners[0].x, corners[2].x), xMax = Mathf.Max(corners[0].x, corners[2].x);
                float yMin = Mathf.Min(corners[0].y, corners[2].y), yMax = Mathf.Max(corners[0].y, corners[2].y);
                if (point.x >= xMin && point.x <= xMax && point.y >= yMin && point.y <= yMax)
                {
                    results.Add(new RaycastResult { gameObject = graphic.gameObject, sortingOrder = canvas.sortingOrder, depth = depth });
                }
            }
        }
    }

    public class RectMask2D : UIBehaviour
    {
    }
}
