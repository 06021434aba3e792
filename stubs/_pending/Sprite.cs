// pending: owned by the Unity core helper
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
