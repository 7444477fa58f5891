/*
 * Main game grid: it signals each reveal step to the cabinet state machine, and for results with
 * winlines it starts the winline display again after each pass. A bonus result starts the bonus
 * instead, and results without winlines go to the base EndReveal.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuavoVia.Pool;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;

public class MainGrid : GameGrid
{
	#region Unity & BaseGrid Methods
	
    protected override IEnumerator Reveal_Routine()
    {
        Cabinet.gameFSM.DispatchEventInStates(com.telbeno.cabinet.events.GameEventType.OnReelRevealStep);
        yield return base.Reveal_Routine();
    }
	
	//The base grid calls this method by default
	protected override void EndReveal()
	{
		//If there is a winline then start the winline loop
		if (CurrentData.winlinesData != null && CurrentData.winlinesData.Length != 0)
		{
			firstWinlineLoop = true;
			winlineMainRoutines[WinlineMainRoutineIndex] = StartCoroutine(WinlineFull_Routine());
		}
		else
		{
			base.EndReveal();
		}
	}

    protected override void PlayWinlineSfx(WinlineData winline, bool firstLoop)
    {
        // Winline sounds play only on the first pass.
        if (firstLoop) base.PlayWinlineSfx(winline, firstLoop);
    }

    protected override IEnumerator EndWinline_Routine(float firstDelay, float secondDelay)
    {        
        if (CurrentData.IsBonus)
        {
            AbstractGameController.Instance.StartBonus();
        }
        else
        {
            yield return YieldInstructionUtility.RequestWaitForSeconds(firstDelay);

            if (AbstractGameLayout.Instance.BigWinActive)
                yield return new WaitUntil(() => !AbstractGameLayout.Instance.BigWinActive);

            // On the first pass Active is cleared right after firstDelay and any big win; on later
            // passes only after secondDelay as well.
            if (firstWinlineLoop)
            {
                anim.SetBool("Active", false);
            }

            yield return YieldInstructionUtility.RequestWaitForSeconds(secondDelay);

            if (!firstWinlineLoop)
            {
                anim.SetBool("Active", false);
            }
            firstWinlineLoop = false;
            // Each pass ends by starting the next one in the same routine slot.
            winlineMainRoutines[WinlineMainRoutineIndex] = StartCoroutine(WinlineFull_Routine());
        }
    }
    #endregion
}
