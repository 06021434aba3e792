// Stand-in for DOTween (DG.Tweening). The game imports the namespace in three files but makes no
// tween, so the stand-in holds nothing but the namespace.
namespace DG.Tweening
{
    public static class DOTween
    {
    }
}
