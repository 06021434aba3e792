// Stand-in for Unity's engine (UnityEngine.Animator): whether a disabled animator keeps its
// controller state; a holder, as nothing is animated.
namespace UnityEngine
{
    public partial class Animator
    {
        bool m_keepAnimatorControllerStateOnDisable;

        public bool keepAnimatorControllerStateOnDisable
        {
            get { return m_keepAnimatorControllerStateOnDisable; }
            set { m_keepAnimatorControllerStateOnDisable = value; }
        }
    }
}
