// Stand-in for DOTween's DG.Tweening.Tweener: a tween of one value from its start to an end.
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        internal Tweener(float duration) : base(duration)
        {
        }
    }
}
