// Stand-in for DOTween's DG.Tweening.Core.DOGetter: reads the value a tween drives.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
}
