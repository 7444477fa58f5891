// Stand-in for DOTween's DG.Tweening.TweenCallback delegates: what a tween calls back on update, completion and kill.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);
}
