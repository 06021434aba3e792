// Stand-in for the UI Extensions package (UnityEngine.UI.Extensions.UILineRenderer): a UI graphic
// drawn as a line through points; holds its points. Nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] Vector2[] m_points = new Vector2[0];

        public Vector2[] Points
        {
            get { return m_points; }
            set { m_points = value; }
        }
    }
}
