// pending: owned by the Unity core helper
namespace UnityEngine
{
    public struct TextGenerationSettings
    {
        public Vector2 generationExtents;
    }
}
