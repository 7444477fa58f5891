/*
 * Generic winline presentation for this game's grid. It hooks the base controller's phases to
 * focus and animate winning slots, dim the rest during the intro, and play a prize timeline
 * showing the total prize. While a bonus is triggering, the prize display is hidden and intro
 * timing defers to the base controller. Frames that repeat on slots shared by several winlines are
 * hidden after building.
 */
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using QuavoVia.Easing;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace ELNEVIA
{
	public abstract class FG2WinlineControllerBase<GRIDSLOT, GRIDSLOTSYMBOL> : AbstractWinlinesController<FG2WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL>, GRIDSLOT, ELNEVIA_WinlineControllerData> where GRIDSLOT : ELNEVIA_GridSlotBase where GRIDSLOTSYMBOL : ELNEVIA_GridSlotSymbolBase
	{
		[SerializeField]
		protected PlayableDirector prizeDirector;
		[SerializeField]
		protected TMP_Text prizeText;

		protected WaitWhile waitPrizeDirector;

		List<ELNEVIA_GridSlotBase> framesSlotList = new List<ELNEVIA_GridSlotBase>();

		protected const string defaultLayer = "Default";

		protected override void Awake()
		{
			base.Awake();
			// Built once so routines can yield on it until the prize timeline stops playing.
			waitPrizeDirector = new WaitWhile(() => prizeDirector.state == PlayState.Playing);
			prizeText.gameObject.SetActive(false);
		}

		protected override void OnShowWinlines()
		{
			base.OnShowWinlines();
			for (int i = 0; i < AllWinlineSlots.Count; i++)
			{
				AllWinlineSlots[i].SetFocused(true);
				AllWinlineSlots[i].TriggerAnimation();
			}			
			
			if (Data.bonusTriggering)
			{
				prizeText.gameObject.SetActive(false);
			}
			else
			{
				prizeText.text = TotalPrize.FormatCash();
				prizeDirector.Play();
			}
		}

		protected override IEnumerator BeforeShowIntroWinlinesRoutine()
		{
			for (int j = 0; j < NonWinlineSlots.Count; j++)
			{
				// Non-winning slots are unfocused before the intro, then refocused with their
				// layer reset to Default after it.
				NonWinlineSlots[j].SetFocused(false, false);
			}
			yield break;
		}
		
		protected override bool IntroIsRunning()
		{
			if (Data.bonusTriggering)
				return base.IntroIsRunning();
			
			// Example: with a 2.0 s prize timeline, the intro counts as finished once time passes
			// 1.8 s, so the next phase begins slightly before the timeline ends.
			return prizeDirector.time <= (prizeDirector.duration - 0.2);
		}		

		protected override IEnumerator AfterShowIntroWinlinesRoutine()
		{
			for (int i = 0; i < NonWinlineSlots.Count; i++)
			{
				NonWinlineSlots[i].SetFocused(true, false);
				NonWinlineSlots[i].SetLayer(defaultLayer);
			}
			yield return null;
		}

		protected override IEnumerator BeforeLoopRoutine()
		{
			yield return WaitForSecondsCustom.Get(0.5f, true);
		}

		protected override void OnEndWinlinesStarted()
		{
			base.OnEndWinlinesStarted();
			for (int i = 0; i < AllWinlineSlots.Count; i++)
			{
				AllWinlineSlots[i].SetFocused(true);
			}
		}

		protected override void OnEndWinlinesFinished()
		{
			base.OnEndWinlinesFinished();
			for (int i = 0; i < AllWinlineSlots.Count; i++)
			{
				AllWinlineSlots[i].SetFocused(true);
			}
		}

		protected override void OnWinlinesBuilded()
		{
			base.OnWinlinesBuilded();
			// Cleared on every rebuild so slots from a previous result aren't treated as already
			// framed.
			framesSlotList.Clear();
			for (int i = 0; i < Winlines.Count; i++)
			{
				List<ELNEVIA_FrameGridSlotBehaviour> slotFrames = Winlines[i].slotFrames;
				for (int j = 0; j < slotFrames.Count; j++)
				{
					ELNEVIA_FrameGridSlotBehaviour slotFrame = slotFrames[j];
					// The first frame for a slot, in winline order, stays; later frames pointing
					// at the same slot are deactivated. Two winlines crossing one slot keep only
					// the first line's frame there.
					if (framesSlotList.Contains(slotFrame.slotRef))
					{
						slotFrame.gameObject.SetActive(false);
					}
					else 
					{
						framesSlotList.Add(slotFrame.slotRef);
					}
				}
			}
		}

		protected override IEnumerator PauseWinlinesRoutine(bool animated)
		{
			// Pausing only hides the frames; slot focus is left unchanged.
			foreach (FG2WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL> winlineModule in Winlines)
			{
				winlineModule.slotFrames.ForEach(delegate (ELNEVIA_FrameGridSlotBehaviour slotFrame)
				{
					slotFrame.SetVisible(false);
				});
			}
			yield break;
		}
	}
}
