// pending: owned by the Unity helpers
// Stand-in for Unity's engine (UnityEngine.Texture2D): the name only, for PlayGamesUserProfile.image.
namespace UnityEngine
{
    public partial class Texture2D : Object
    {
    }
}
