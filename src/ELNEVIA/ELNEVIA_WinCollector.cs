/*
 * Pays out slot prizes one at a time in slot order. For each slot with a positive prize that is
 * not a pooper, Collect starts the slot's CollectPrizeRoutine toward collectFinalPosition, plays
 * the bang-up sound, waits 0.3 s, hides the coin image and reports the prize through
 * OnCollectPrize. The coin parent is visible only while Collect runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace ELNEVIA
{
	public class ELNEVIA_WinCollector : MonoBehaviour
	{
		public Action<int> OnCollectPrize;
		
		[SerializeField] private Transform collectFinalPosition;
		[SerializeField] private  TextMeshProUGUI dynamicTextToAnimate;
		[SerializeField] private  TextMeshProUGUI dynamicTextToAnimate2;

		[SerializeField] private  GameObject coinParent;
		
		[SerializeField] string bangupAudio;

		private int cachedSlotIdOrder;
		/// <summary>
		/// Flips after each collected slot; ResetDynamicText uses it to choose which of the two
		/// texts to reset.
		/// </summary>
		private bool useFirstDynamic;
		public IEnumerator Collect(List<ELNEVIA_LeprechaunsGoldSlot> slots)
		{
			coinParent.SetActive(true);
			
			useFirstDynamic = true;
			int slotId = 0;
			while (slotId < slots.Count)
			{
				cachedSlotIdOrder = slotId;
				ELNEVIA_LeprechaunsGoldSlot slot = slots[cachedSlotIdOrder];
				if(slot.CurrentPrize > 0 && !slot.IsPooper) {
					slot.SetPrizeValue(slot.CurrentPrize);
					StartCoroutine(slot.CollectPrizeRoutine(collectFinalPosition.position));

					Singleton<SoundManager>.Instance.PlaySingle(bangupAudio);
					yield return WaitForSecondsCustom.Get(0.3f, true);
					
					slot.coinImg.transform.localScale=Vector3.zero;
					OnCollectPrize?.Invoke(slot.CurrentPrize);
					useFirstDynamic = !useFirstDynamic;
				}
				slotId++;
			}
			yield return WaitForSecondsCustom.Get(0.1f, true);
			
			coinParent.SetActive(false);
			
		}

		void ResetDynamicText()
		{
				if (useFirstDynamic)
				{
					dynamicTextToAnimate.gameObject.SetActive(true);
					dynamicTextToAnimate.transform.localScale = Vector3.one;
				}
				else
				{
					dynamicTextToAnimate2.gameObject.SetActive(true);
					dynamicTextToAnimate2.transform.localScale = Vector3.one;
				}
		}

		public void Skip()
		{
			// Stops every coroutine on this component, including Collect when it was started here.
			StopAllCoroutines();
		}
	}
}
