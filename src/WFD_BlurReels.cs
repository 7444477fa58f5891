/*
 * Holds the settings and sprite renderers for a blurred reel strip. Start records the reel's
 * starting position, and the renderers are filled with random sprites taken from a shared
 * WFD_SetSymbols set.
 */
using UnityEngine;

public class WFD_BlurReels : MonoBehaviour
{
    [SerializeField] protected Vector2 resetPosition;
    [SerializeField] protected float minY;
    [SerializeField] protected float maxY;

    [Header("Sprites")] [SerializeField] protected SpriteRenderer[] symbolSpriteImgs;
    [SerializeField] protected WFD_SetSymbols wfd_SetSymbols;

    protected Vector2 defaultPosition;
    protected Coroutine reelSpinCoroutine;
    protected Coroutine reelStopCoroutine;
    protected const float SPEED_MULTIPLIER = 0.3333333f;

    private void Start()
    {
        defaultPosition = transform.localPosition;
        // Copying x means that a later jump to resetPosition moves the reel only vertically.
        resetPosition.x = transform.localPosition.x;
    }

    protected void ChangeSymbolSprites()
    {
        for (var i = 0; i < symbolSpriteImgs.Length; i++)
        {
            var newIndex = Random.Range(0, wfd_SetSymbols.SymbolSprites.Length);
            symbolSpriteImgs[i].sprite = wfd_SetSymbols.SymbolSprites[newIndex];
        }
    }
}
