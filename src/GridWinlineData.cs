/*
 * Stores win-line display timings, the frame fade curve and a position-adjust flag, as an asset
 * created from the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Winline Data", menuName = "Data/Grid/Winline")]
public class GridWinlineData : ScriptableObject
{
    public float startDelay;

    public float slotsDelay;

    public float textDelay;

    public float frameDuration;

    public AnimationCurve frameCurve;

    public float interval;

    public float repeatDelay;

    public float firstLoopExtraDelay;

    public bool adjustsPosition;
}
