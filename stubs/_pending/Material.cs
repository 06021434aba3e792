// pending: owned by the Unity core helper
namespace UnityEngine
{
    public class Material : Object
    {
    }
}
