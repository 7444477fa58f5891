// Stand-in for DOTween's DG.Tweening.Plugins.Options.VectorOptions: names the kind of tweener in TweenerCore's type; it holds no settings here.
namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions
    {
    }
}
