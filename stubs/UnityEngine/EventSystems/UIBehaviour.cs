// Stand-in for Unity's UI (UnityEngine.EventSystems.UIBehaviour): the MonoBehaviour base of UI
// components, with the hooks a UI component overrides. EngineHost calls Awake, OnEnable, Start,
// OnDisable and OnDestroy; RectTransform calls OnRectTransformDimensionsChange. Nothing calls
// OnCanvasHierarchyChanged: the stand-in's canvases do not tell their children.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
        }

        protected virtual void OnCanvasHierarchyChanged()
        {
        }
    }
}
