// Stand-in for DOTween's DG.Tweening.RotateMode: how DORotate reaches its end angles.
namespace DG.Tweening
{
    public enum RotateMode
    {
        // The shortest way to the end angles (no more than 180° an axis).
        Fast,
        // The full way from the start angles to the end angles, whole turns included.
        FastBeyond360
    }
}
