// Stand-in for Unity's engine (UnityEngine.RectOffset): the four insets of a layout group's
// padding.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }
}
