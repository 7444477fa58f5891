/*
 * Stores tuning for the grid's out and in reveal animations: delays, sounds, travel directions and
 * whether to reveal per column.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RevealData", menuName = "Data/Grid/Reveal")]
public class GridRevealData : ScriptableObject
{
    [Header("Out")]
    public float preDelay;
    public float slotOutDelay;
    public float rowOutDelay;
    public float outFinalDelay;
    public CustomAudioClip outSfx;

    [SerializeField] private Vector2Int outDirection;

    /// <summary>
    /// The serialized y is negated, so an inspector value of (0, 1) comes out as (0, -1);
    /// InDirection applies the same flip.
    /// </summary>
    public Vector2Int OutDirection => new Vector2Int(outDirection.x, outDirection.y * -1);

    [Header("In")]
    public float slotInDelay;
    public float rowInDelay;
    public float finalDelay;
    public CustomAudioClip inSfx;

    [SerializeField] private Vector2Int inDirection;

    public Vector2Int InDirection => new Vector2Int(inDirection.x, inDirection.y * -1);

    public bool revealPerColumn;
    
}
