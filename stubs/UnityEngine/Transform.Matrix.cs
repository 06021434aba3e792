// Stand-in for Unity's engine (UnityEngine.Transform): the transform as a matrix.
namespace UnityEngine
{
    public partial class Transform
    {
        /// <summary>
        /// The matrix taking local points to world space: the parent's matrix times this
        /// transform's translation, rotation and scale.
        /// </summary>
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }
    }
}
