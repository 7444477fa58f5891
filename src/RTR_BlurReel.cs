/*
 * Base reel component that records its starting local position on Start and can refill its sprite
 * renderers with random symbol sprites. The protected bounds, coroutine slots and speed constant
 * are kept for derived reels.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Games.RTR2._Scripts;

public class RTR_BlurReel : MonoBehaviour
{
    [SerializeField] protected Vector2 resetPosition;
    [SerializeField] protected float minY;
    [SerializeField] protected float maxY;

    [Header("Sprites")]
    [SerializeField] protected SpriteRenderer[] symbolSpriteRends;

    [SerializeField] protected RTR_SetSymbols rtr_SetSymbols;

    protected Vector2 defaultPosition;
    protected Coroutine reelSpinCoroutine;
    protected Coroutine reelStopCoroutine;

    protected const float SPEED_MULTIPLIER = 1f / 3f;

    void Start()
    {
        defaultPosition = transform.localPosition;
        // Only x is copied, so a reset keeps the reel's column while y stays as set in the
        // inspector.
        resetPosition.x = transform.localPosition.x;
    }

    protected void ChangeSymbolSprites()
    {
        for (int i = 0; i < symbolSpriteRends.Length; i++)
        {
            // Range with int bounds excludes the maximum, so each index is valid; an empty sprite
            // array would throw.
            int randomIndex = UnityEngine.Random.Range(0, rtr_SetSymbols.SymbolSprites.Length);
            symbolSpriteRends[i].sprite = rtr_SetSymbols.SymbolSprites[randomIndex];
        }
    }
}
