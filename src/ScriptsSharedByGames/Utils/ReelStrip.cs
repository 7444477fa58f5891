/*
 * Abstract base for a reel made of grid slots. It keeps the registered slots and, in Awake,
 * records the inspector spin count as the base that subclasses add extra laps to. Spinning,
 * stopping, anticipation effects and step completion are left to subclasses, and a shared FadeOut
 * coroutine takes a sprite's alpha to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ScriptsSharedByGames.Utils
{
	public abstract class ReelStrip : MonoBehaviour
	{
		[field: SerializeField, Range(0, 200)] protected int NumberOfSpins { get; set; } = 6;

		[SerializeField] protected List<SpriteBaseGridSlot> m_Slots = new List<SpriteBaseGridSlot>();

		public List<SpriteBaseGridSlot> Slots => m_Slots;

		protected int m_BaseNumberOfSpins = 6;
		public Action OnStepComplete;


		protected virtual void Awake()
		{
			m_BaseNumberOfSpins = NumberOfSpins;
		}

		public virtual void RegisterSlot(SpriteBaseGridSlot slot)
		{
			DisableAllSpines(slot);
			m_Slots.Add(slot);
		}

		public virtual void UnregisterSlot(SpriteBaseGridSlot slot)
		{
			m_Slots.Remove(slot);
		}

		public virtual void DisableAllSpines(SpriteBaseGridSlot slot)
		{
		}

		public abstract void SpinReels(params object[] args);

		public abstract void StopSpinning();

		public abstract void ShowAnticipationFx();

		public abstract void HideAnticipationFx();

		protected abstract void StepComplete();

		/// <summary>
		/// Alpha is computed from 1 whatever the sprite's current alpha is, over half a second. The
		/// clamp holds it at 0 when elapsed time overshoots on the last frame.
		/// </summary>
		protected virtual IEnumerator FadeOut(SpriteRenderer spr)
		{
			float elapsedTime = 0;
			Color c = spr.color;
			float fadeTime = .5f;

			while (elapsedTime < fadeTime)
			{
				yield return null; // Wait for next frame
				elapsedTime += Time.deltaTime;

				// Use Alpha Clamp 01 as a failsafe against going negative
				c.a = 1f - Mathf.Clamp01(elapsedTime / fadeTime);

				// Assign alpha back to renderer
				spr.color = c;
			}
		}
	}
}
