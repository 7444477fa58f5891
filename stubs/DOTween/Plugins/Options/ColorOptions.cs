// Stand-in for DOTween's DG.Tweening.Plugins.Options.ColorOptions: names the kind of tweener in TweenerCore's type; it holds no settings here.
namespace DG.Tweening.Plugins.Options
{
    public struct ColorOptions
    {
    }
}
