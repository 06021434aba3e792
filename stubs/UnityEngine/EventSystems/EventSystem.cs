// Stand-in for Unity's UI (UnityEngine.EventSystems: EventSystem, PointerEventData, RaycastResult
// and the pointer and drag handler interfaces). RaycastAll asks every enabled GraphicRaycaster
// for the graphics under the pointer, topmost first as Unity draws them: by sorting order, then
// of canvases of one order the one drawn later (later in the hierarchy), then in a canvas the
// graphic drawn later. No input is read: a host or a test sends events by calling the handlers
// (e.g. Button.OnPointerClick).
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_systems = new List<EventSystem>();

        /// <summary>
        /// The first enabled event system.
        /// </summary>
        public static EventSystem current
        {
            get { return s_systems.Count > 0 ? s_systems[0] : null; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_systems.Remove(this);
            base.OnDisable();
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            GraphicRaycaster.RaycastAll(eventData, raycastResults);
            raycastResults.Sort((a, b) =>
            {
                if (a.sortingOrder != b.sortingOrder)
                {
                    return b.sortingOrder.CompareTo(a.sortingOrder);
                }
                Canvas canvasA = a.gameObject.GetComponentInParent<Canvas>(), canvasB = b.gameObject.GetComponentInParent<Canvas>();
                return canvasA != canvasB ? HierarchyOrder(canvasB.transform, canvasA.transform) : b.depth.CompareTo(a.depth);
            });
        }

        /// <summary>
        /// Which of two objects comes first in the hierarchy (its parent first, then by sibling
        /// index); objects under different roots are not ordered.
        /// </summary>
        static int HierarchyOrder(Transform a, Transform b)
        {
            List<int> pathA = SiblingPath(a), pathB = SiblingPath(b);
            for (int i = 0; i < pathA.Count && i < pathB.Count; i++)
            {
                if (pathA[i] != pathB[i])
                {
                    return i == 0 ? 0 : pathA[i].CompareTo(pathB[i]);
                }
            }
            return pathA.Count.CompareTo(pathB.Count);
        }

        static List<int> SiblingPath(Transform transform)
        {
            var path = new List<int>();
            for (; transform != null; transform = transform.parent)
            {
                path.Insert(0, transform.parent != null ? transform.GetSiblingIndex() : transform.GetInstanceID());
            }
            return path;
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        internal int sortingOrder;
        internal int depth;
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
