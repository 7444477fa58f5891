// Stand-in for DOTween's DG.Tweening.LoopType: how a looping tween starts each loop again.
namespace DG.Tweening
{
    public enum LoopType
    {
        // Each loop starts again from the start value.
        Restart,
        // Loops go forward and backward by turns.
        Yoyo
    }
}
