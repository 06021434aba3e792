// Stand-in for Unity's engine (UnityEngine.LayerMask): a 32-bit mask of layers, and the names of
// Unity's built-in layers (the project's own layer names are not here).
namespace UnityEngine
{
    public partial struct LayerMask
    {
        static readonly string[] s_layerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { m_Mask = intVal };
        }

        /// <summary>
        /// The index of a named layer, or -1 for a name no layer has.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            return layerName == null ? -1 : System.Array.IndexOf(s_layerNames, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
