/*
 * Scrolls a blurred reel strip downward to fake a spin. StartSpining restarts SpinCO, which loops
 * while SetLoopStatus(true) holds. Each time the strip passes minY, it wraps back to resetPosition
 * with fresh random sprites. Once the loop flag is cleared, the strip finishes at triple speed
 * down to maxY and then runs the callback.
 */
using System.Collections;
using UnityEngine;


public class WFD_MainGameBlurReel : MonoBehaviour
{
    [SerializeField] protected Vector2 resetPosition;
    [SerializeField] protected float minY;
    [SerializeField] protected float maxY;
    [Header("Sprites")]
    [SerializeField] protected SpriteRenderer[] symbolSpriteRends;
    [SerializeField] protected WFD_SetSymbols wfd_SetSymbols;

    protected Vector2 defaultPosition;
    protected Coroutine reelSpinCoroutine;
    protected Coroutine reelStopCoroutine;
    protected const float SPEED_MULTIPLIER = 0.3333333f;

    private bool canLoop;

    public void SetLoopStatus(bool value)
    {
        canLoop = value;
    }
    
    private void Start()
    {
        defaultPosition = transform.localPosition;
        resetPosition.x = transform.localPosition.x;
    }

    private void ChangeSymbolSprites()
    {
        for (var i = 0; i < symbolSpriteRends.Length; i++)
        {
            var newIndex = Random.Range(0, wfd_SetSymbols.SymbolSprites.Length);
            symbolSpriteRends[i].sprite = wfd_SetSymbols.SymbolSprites[newIndex];
        }
    }

    public void StartSpining(float speed, float delay, System.Action onComplete = null)
    {
        if (reelSpinCoroutine != null)
        {
            StopCoroutine(reelSpinCoroutine);
        }
        
        // Stopping the old routine first keeps two coroutines from moving the same transform.
        reelSpinCoroutine = StartCoroutine(SpinCO(speed, delay, onComplete));
    }
    
    private IEnumerator SpinCO(float speed, float delay, System.Action onComplete = null)
    {
        transform.localPosition = defaultPosition;
        yield return new WaitForSeconds(delay);
        // Speed is in units per second: at 600 with a 0.016 s frame, the strip drops 9.6 units.
        while (canLoop)
        {
            transform.localPosition = new Vector2(transform.localPosition.x,
                transform.localPosition.y - (Time.deltaTime * speed));
            if (transform.localPosition.y <= minY)
            {
                transform.localPosition = resetPosition;
                ChangeSymbolSprites();
            }

            yield return null;
        }

        // If canLoop is already false after the delay, the loop is skipped and the reel goes
        // straight to this stop phase.
        speed *= 3;
        while (transform.localPosition.y > maxY)
        {
            transform.localPosition = new Vector2(transform.localPosition.x,
                transform.localPosition.y - (Time.deltaTime * speed));
            yield return null;
        }
        onComplete?.Invoke();
    }
}
