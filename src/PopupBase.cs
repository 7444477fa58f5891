/*
 * Shows a prize popup built on AbstractPopup. It wraps the base appearance in a camera blur and an
 * animator Visible flag, and plays the rollup audio as a three-track sequence. While the amount
 * rolls up, the prize text pops in and then grows. At the end it pops again and can fire a coin
 * explosion. EndPopup zeroes the label scale and starts the bonus return before the base ends the
 * popup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using _Core._Scripts.Utility;

public class PopupBase : AbstractPopup
{
    #region Variables

    #region Settings

    [SerializeField] protected Animator animator;

    [Header("Rollup Pop")]
    [SerializeField] private float rollupPopScale = 1f;
    [SerializeField] private float rollupPopDuration = 0.6f;

    [Header("Rollup End Pop")]
    [SerializeField] private float rollupEndPopDuration = 0.6f;

    #endregion

    #region InternalReferences

    private SoundManager.TrackSequencePlayer rollupAudioSequence;

    #endregion

    #region References

    [SerializeField] protected CustomAudioClip onStartSfx;

    [Header("Rollup References")]
    [SerializeField] private CustomAudioClip rollupStartSfx;
    [SerializeField] private CustomAudioClip rollupLoopSfx;
    [SerializeField] private CustomAudioClip rollupEndSfx;

    [Header("Prize Rollup")]
    [SerializeField] protected Text prizeOutput;
    [SerializeField] protected TMPro.TextMeshProUGUI prizeOutputTMP;
    [SerializeField] protected float rollupStartDelay;
    [SerializeField] protected float rollupEndDelay;
    [SerializeField] private AnimationCurve rollupPopCurve;

    [Header("Rollup Scaling")]
    [SerializeField] private float rollupScalingDelay;
    [SerializeField] protected float minRollupScale;
    [SerializeField] protected float maxRollupScale;
    [SerializeField] private AnimationCurve rollupEndPopCurve;

    [Header("Coin Explosion")]
    [SerializeField] protected GameObject coinExplosionVfx;
    [SerializeField] protected CustomAudioClip coinExplosionSfx;
    [SerializeField] protected float coinStartDelay;
    [SerializeField] protected float coinLoopDuration;
    [SerializeField] protected float coinKillDelay;
    #endregion

    #region Current State

    [Header("Delays")]
    [SerializeField] protected float appearStartDelay;
    [SerializeField] protected float blurEndDelay;
    [HideInInspector] public bool AllowBlur = true;

    #endregion

    #region ReUsed Variables
    /// <summary>
    /// The final size rises with RollupFactor; min 1, max 2 and a factor of 0.5 give 1.5.
    /// </summary>
    protected virtual float scale => Mathf.Lerp(minRollupScale, maxRollupScale, RollupFactor);
    /// <summary>
    /// The parameter hash is computed once rather than on every SetBool.
    /// </summary>
    private readonly int visibleAnimatorString = Animator.StringToHash("Visible");
    #endregion
    #endregion

    #region Unity Methods
    protected virtual void Awake()
    {
        // The tracks run in the order start, loop, end. The sequence does not start itself; it
        // plays when the rollup starts and jumps to its last track when the rollup ends.
        rollupAudioSequence = new SoundManager.TrackSequencePlayer(
            tracks: new CustomAudioClip[]
            {
                rollupStartSfx, rollupLoopSfx, rollupEndSfx
            },
            crossFadeDuration: 0,
            autoStart: false,
            type: ESequenceType.TimelineSFX
        );
    }
    #endregion

    #region Appear Methods
    protected override IEnumerator Appear_Routine_Internal(int prize)
    {
        // AllowBlur is read separately here and at the end, so its value at each of those moments
        // decides.
        if (AllowBlur) SetBlurActive(true);
        yield return YieldInstructionUtility.RequestWaitForSeconds(appearStartDelay);

        animator?.SetBool(visibleAnimatorString, true);

        yield return base.Appear_Routine_Internal(prize);

        animator?.SetBool(visibleAnimatorString, false);

        yield return YieldInstructionUtility.RequestWaitForSeconds(blurEndDelay);

        if (AllowBlur) SetBlurActive(false);
    }
    #endregion

    #region Helper Methods
    protected virtual void SetBlurActive(bool active)
    {
        Singleton<GameCameraBase>.Instance?.SetBlurActive(active);
    }

    protected override void SetCashValue(string cash)
    {
        prizeOutputTMP?.SetText(cash);
        prizeOutput?.SetText(cash);
    }

    protected override IEnumerator OnRollupStartedRoutine()
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(rollupStartDelay);
        rollupAudioSequence.Play(0, 0, true);
    }

    protected override IEnumerator OnRollupRoutine(int prize)
    {
        // The base rollup is started without being awaited, so it runs alongside the pop and
        // scaling below.
        this.prize = prize;
        StartCoroutine(base.OnRollupRoutine(prize));
        //Pop
        yield return CoroutineUtility.CurveRoutine(rollupPopDuration, rollupPopCurve, (t, v) =>
        {
            var localScale = Vector3.one * v * rollupPopScale;

            if (prizeOutput != null) prizeOutput.transform.localScale = localScale;
            if (prizeOutputTMP != null) prizeOutputTMP.transform.localScale = localScale;
        });

        yield return YieldInstructionUtility.RequestWaitForSeconds(rollupScalingDelay);

        // The scaling fills the rest of the rollup; RollupDuration 3, a delay of 0.4 and a pop of
        // 0.6 leave 2.0.
        var scalingDuration = RollupDuration - rollupScalingDelay - rollupPopDuration;
        Debug.Log($"Scale down: {minRollupScale} -> {scale} ({scalingDuration})");
        yield return CoroutineUtility.CurveRoutine(scalingDuration, (t, v) =>
        {
            // This uses t rather than the curve value, so the size grows linearly in time from
            // minRollupScale to scale.
            var localScale = Vector3.one * Mathf.Lerp(minRollupScale, scale, t);

            if (prizeOutput != null) prizeOutput.transform.localScale = localScale;
            if (prizeOutputTMP != null) prizeOutputTMP.transform.localScale = localScale;
        });
    }

    protected override IEnumerator OnRollupEndedRoutine()
    {
        // The coin explosion is not awaited and may still be running after this routine returns.
        if (coinExplosionVfx != null) StartCoroutine(CoinExplosion_Routine());

        yield return StartCoroutine(CoroutineUtility.CurveRoutine(rollupEndPopDuration, rollupEndPopCurve, (t, v) =>
        {
            // The end pop multiplies the curve value by the final rollup size.
            var localScale = Vector3.one * v * scale;

            if (prizeOutput != null) prizeOutput.transform.localScale = localScale;
            if (prizeOutputTMP != null) prizeOutputTMP.transform.localScale = localScale;
        }));

        // After the end pop, the audio jumps to the last track, the end sound.
        rollupAudioSequence.ToLast(0, true);

        yield return YieldInstructionUtility.RequestWaitForSeconds(rollupEndDelay);
    }

    protected IEnumerator CoinExplosion_Routine()
    {
        // The effect appears after coinStartDelay and is hidden after coinLoopDuration plus
        // coinKillDelay.
        yield return YieldInstructionUtility.RequestWaitForSeconds(coinStartDelay);

        coinExplosionVfx.SetActive(true);
        Singleton<SoundManager>.Instance.PlaySingle(coinExplosionSfx);

        yield return YieldInstructionUtility.RequestWaitForSeconds(coinLoopDuration);
        yield return YieldInstructionUtility.RequestWaitForSeconds(coinKillDelay);

        coinExplosionVfx.SetActive(false);
    }
    #endregion

    #region IPopup Methods
    public override void Appear(int prize)
    {
        base.Appear(prize);

        // The start sound plays only when a clip is assigned.
        if (onStartSfx)
            Singleton<SoundManager>.Instance.PlayTrack(onStartSfx, 0);
    }

    public override void EndPopup()
    {
        // Zero scale keeps the prize text hidden until the next pop enlarges it.
        if (prizeOutput != null) prizeOutput.transform.localScale = Vector3.zero;
        if (prizeOutputTMP != null) prizeOutputTMP.transform.localScale = Vector3.zero;

        Singleton<AbstractGameController>.Instance.StartBonusReturn();

        base.EndPopup();
    }
    #endregion
}
