// Stand-in for Unity's engine (UnityEngine.Canvas, RenderMode, CanvasGroup): the root of a UI and
// a group setting that covers a subtree; holders of the values set on them. Nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public sealed class Canvas : Behaviour
    {
        RenderMode m_renderMode;
        Camera m_worldCamera;
        float m_planeDistance = 100f;
        int m_sortingOrder;
        float m_scaleFactor = 1f;

        public RenderMode renderMode
        {
            get { return m_renderMode; }
            set { m_renderMode = value; }
        }

        public Camera worldCamera
        {
            get { return m_worldCamera; }
            set { m_worldCamera = value; }
        }

        public float planeDistance
        {
            get { return m_planeDistance; }
            set { m_planeDistance = value; }
        }

        public int sortingOrder
        {
            get { return m_sortingOrder; }
            set { m_sortingOrder = value; }
        }

        /// <summary>
        /// Set by a host or a test as a canvas scaler would; 1 by default.
        /// </summary>
        public float scaleFactor
        {
            get { return m_scaleFactor; }
            set { m_scaleFactor = value; }
        }

        /// <summary>
        /// The screen area the canvas covers: the whole screen.
        /// </summary>
        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_alpha = 1f;

        public float alpha
        {
            get { return m_alpha; }
            set { m_alpha = Mathf.Clamp01(value); }
        }
    }
}
