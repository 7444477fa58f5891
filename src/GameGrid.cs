/*
 * Adds shared winline presentation to the base grid: it pools one instance of each winline effect
 * prefab on Start, refocuses every slot when symbols are hidden, and on the first winline loop
 * plays a low, medium or high effect chosen by prize tier. The end of a reveal is reported to the
 * game controller.
 */
using System.Linq;
using QuavoVia.Pool;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using com.telbeno.cabinet;

/// <summary>
/// Extension class of the base grid abstraction
/// Its purpose is to add standardized visual systems and to improve the overall dynamic behaviour of the grid 
/// </summary>
public class GameGrid : BaseGrid
{
    #region Var
    
    [Header("Winline effects")]
    [SerializeField] private float delayToPlayWinlineEffects = 0.2f;
    
    //The effect that triggers when the first winline match happens, can be a tier system based on wager size
    [SerializeField] private Transform customBoudariesWorldPosition;
    [SerializeField] private WinlineEffect winlineEffectLow;
    [SerializeField] private WinlineEffect winlineEffectMedium;
    [SerializeField] private WinlineEffect winlineEffectHigh;
    #endregion

    #region Unity & BaseGrid Methods

    protected override void Awake()
    {
        base.Awake();
        OnRevealSymbolsOutStartedEvent += OnRevealSymbolsOut;
    }
    
    protected virtual void OnDestroy()
    {
        OnRevealSymbolsOutStartedEvent -= OnRevealSymbolsOut;        
    }
    
    /// <summary>
    /// Each assigned prefab gets a pool with one instance made up front, so PlayMainWinlineVfx can
    /// fetch it by prefab name.
    /// </summary>
    protected virtual void Start()
    {
        if (winlineEffectLow.prefab != null)
            PoolHandler.Instance.AddPoolAndInstantiate(winlineEffectLow.prefab, 1);
        
        if (winlineEffectMedium.prefab != null)
            PoolHandler.Instance.AddPoolAndInstantiate(winlineEffectMedium.prefab, 1);
        
        if (winlineEffectHigh.prefab != null)
            PoolHandler.Instance.AddPoolAndInstantiate(winlineEffectHigh.prefab, 1);
    }
    
    protected virtual void OnRevealSymbolsOut()
    {
        for (var i = 0; i < slots.Count; i++)
        {
            slots[i].SetFocused(true);
        }
    }
    
    protected override void ExpectedSlotAppear(int slotIndex)
    {
        slots[slotIndex].AppearRaw();
    }

    /// <summary>
    /// Bonus wins stop all tracks and get no effects; on the first loop the commemoration uses the
    /// first winline's index, and non-bonus effects start after delayToPlayWinlineEffects.
    /// </summary>
    protected override void PreWinlineSequenceActions(WinlineData[] winlines, int[] indexes, float totalPrize, bool isBonus, bool firstLoop, bool unfocusOthers)
    {
        if (isBonus)
            SoundManager.Instance.StopTrack(); //stop all tracks when bonus found

        if (unfocusOthers)
        {
            this.SetSymbolsFocused(indexes.ToArray(), true);
        }

        if (firstLoop)
        {
            AbstractGameLayout.Instance.PrizeComemoration(winlines.First().ComemorationIndex, 3);

            if(!isBonus)
                this.Invoke( delayToPlayWinlineEffects, () => PlayMainWinlineEffects(totalPrize) );
        }
        
    }
    
    protected void PlayMainWinlineEffects(float totalPrize, bool isBonus = false)
    {
        // Tier 0 picks the low effect, tier 1 the medium one, and any other tier keeps the high
        // one.
        var effect = winlineEffectHigh;
        var tier = PulltabsUtility.CalculatePrizeLevel(AbstractGameController.Instance.CurrentWager, (int) totalPrize);
        if (tier == 0)
        {
            effect = winlineEffectLow;
        }
        else if (tier == 1)
        {
            effect = winlineEffectMedium;
        }       
        
        // The sound plays even for bonus calls; only the visual is skipped.
        if(effect.sfx)
            SoundManager.Instance.PlaySingle(effect.sfx);    	   

        if (isBonus)
            return;


        // The effect spawns at winlineOutput, else at winlineOutputTM, else at the world origin.
        var position = Vector3.zero;
        if (winlineOutput)
            position = winlineOutput.transform.position;
        else if (winlineOutputTM)
            position = winlineOutputTM.transform.position;
        
        PlayMainWinlineVfx(effect, position);
    }

    protected virtual void PlayMainWinlineVfx(WinlineEffect effect, Vector3 position)
    {
        // After effect.delay, takes a pooled instance at position, fires its event group if it has
        // one, and returns it to the pool after animationDuration.
        this.Invoke(effect.delay, () =>
        {
            if (effect.prefab)
            {
                var effectInstance = PoolHandler.Instance.GetObject(effect.prefab.name, position);

                var spawn = effectInstance.GetComponent<GroupOfEvents>();
                if (spawn)
                {
                    if(customBoudariesWorldPosition != null)
                        (spawn as PrizeRevealVFX).SetBoudariesWoldPosition(customBoudariesWorldPosition.position);

                    spawn.FireGroup();
                }

				this.Invoke(effect.animationDuration,
											() =>
                                            {
												PoolHandler.Instance.StoreObject(effectInstance);
                                            } );
            }
        });
    }

    protected override void PlayWinlineSfx(WinlineData winline, bool firstLoop)
    {
        // The null checks make a missing table or clip play nothing.
        SymbolSfxs?.GetAudioClip(winline.symbol)?.Play();
    }

    protected override void EndReveal()
    {
        // FreeplaysGrid overrides this without calling it, so free plays do not report here.
        AbstractGameController.Instance.RevealInEnded();
    }

    #endregion
}
