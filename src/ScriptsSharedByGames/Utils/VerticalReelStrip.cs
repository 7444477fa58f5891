/*
 * Animates one vertical reel in Update through three phases: an initial bounce against the spin
 * direction, the main scroll, and a final bounce that settles at the rest positions. During the
 * scroll, slots past m_FinalMovePosition wrap back above the top slot and get a new symbol. That
 * symbol comes from the strip, or on the last lap from the game controller's grid data. A lap
 * counts when slot 0 crosses its rest position; after NumberOfSpins laps the callback receives
 * m_ReelIndex.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ScriptsSharedByGames.Utils
{
	public class VerticalReelStrip : ReelStrip
	{
		/// <summary>
		/// The value is the sign of each frame's movement: Down makes LocalPosY decrease and Up
		/// makes it increase.
		/// </summary>
		public enum SpinDirection { Down = -1, Up = 1 }

		[SerializeField] protected SpinDirection m_SpinDirection = SpinDirection.Down;
		/// <summary>
		/// y at which a scrolling slot is wrapped back to the top.
		/// </summary>
		[SerializeField] protected Vector2 m_FinalMovePosition;
		/// <summary>
		/// y offset from the current top slot at which a wrapped slot is placed.
		/// </summary>
		[SerializeField] protected Vector2 m_TopMovePosition;
		/// <summary>
		/// Picks this reel's block in the grid data: the final symbol index is IndexInReelStrip +
		/// slot count × m_ReelIndex.
		/// </summary>
		[SerializeField] protected int m_ReelIndex;

		[SerializeField] private Animator m_AnticipationFx;
		[SerializeField] private SpriteRenderer m_AnticipationSpr;

		private bool m_IsSpinning = false;
		private List<SpriteBaseGridSlot> m_ManipulatedSlots = new List<SpriteBaseGridSlot>();
		private int m_SpunSlots = 0;
		protected float m_SpinSpeed = 60;
		private SymbolType[] m_ReelStripSymbols;
		/// <summary>
		/// Strip index whose symbol every non-final wrapped slot shows.
		/// </summary>
		private int m_CurrentReelStripSymIndexTop;

		private System.Action<int> m_OnComplete;

		[Header("Bounce")]
		[SerializeField] protected bool m_DoInitBounceEffect = true;
		[SerializeField] protected bool m_DoFinalBounceEffect = true;
		[SerializeField] protected float m_InitBounceEffectTime = .3f;
		[SerializeField] protected float m_FinalBounceEffectTime = .3f;
		[SerializeField] protected float m_InitBounceIntensity = 60;
		[SerializeField] protected float m_FinalBounceIntensity = 60;
		protected float m_BounceInitEffectRemainingTime = .3f;
		protected float m_BounceFinalEffectRemainingTime = 0f;


		public void RegisterReelStrip(SymbolType[] symbols, int CurrentReelStripSymIndexTop)
		{
			m_ReelStripSymbols = symbols;
			m_CurrentReelStripSymIndexTop = CurrentReelStripSymIndexTop;
		}

		/// <summary>
		/// args must be a boxed float speed, an Action&lt;int&gt; callback and a boxed int of extra
		/// laps, or the casts throw. RegisterReelStrip must have supplied the strip symbols first.
		/// Turning off the initial bounce zeroes its duration field for this instance from then on.
		/// </summary>
		public override void SpinReels(params object[] args)
		{
			StopSpinning();
			// Copy, because the working order is reshuffled as slots wrap while m_Slots keeps
			// registration order.
			m_ManipulatedSlots = m_Slots.ToList();
			m_SpunSlots = 0;

			if (!m_DoInitBounceEffect)
				m_InitBounceEffectTime = 0;
			m_BounceInitEffectRemainingTime = m_InitBounceEffectTime;
			m_BounceFinalEffectRemainingTime = 0f;

			m_IsSpinning = true;
			m_SpinSpeed = (float)args[0];
			m_OnComplete = (System.Action<int>)args[1];
			// Counted from the Awake-time value, so extra laps don't pile up across spins; base 6
			// plus 2 gives 8.
			this.NumberOfSpins = m_BaseNumberOfSpins + (int)args[2];
		}

		public override void StopSpinning()
		{
			m_IsSpinning = false;

			for (int i = 0; i < m_Slots.Count; i++)
			{
				m_Slots[i].LocalPosY = m_Slots[i].DefaultPosition.y;
				m_Slots[i].DisableBlurSymbols();
			}
		}

		public override void ShowAnticipationFx()
		{
			m_AnticipationSpr.color = Color.white;
		}

		public override void HideAnticipationFx()
		{
			if (m_AnticipationSpr.color.a > 0)
			{
				StartCoroutine(FadeOut(m_AnticipationSpr));
			}
		}

		private void Update()
		{
			if (!m_IsSpinning)
				return;

			int multiplier = (int)m_SpinDirection;

			// Slots move against the spin direction at m_InitBounceIntensity per second for
			// m_InitBounceEffectTime, so 60 × 0.3 moves them about 18 units.
			if (m_DoInitBounceEffect && m_BounceInitEffectRemainingTime > 0)
			{
				for (int i = 0; i < m_ManipulatedSlots.Count; i++)
				{
					m_ManipulatedSlots[i].LocalPosY += (multiplier * -1) * Time.deltaTime * m_InitBounceIntensity;
				}

				m_BounceInitEffectRemainingTime -= Time.deltaTime;
			}
			//PERFORM FINAL BOUNCE EFFECT
			else if (m_DoFinalBounceEffect && m_BounceFinalEffectRemainingTime > 0)
			{
				// Slots start offset in the spin direction and move back against it, and the clamp
				// stops each one at rest. With Down, 60 and 0.3, a slot starts 18 below rest and
				// rises to it.
				for (int i = 0; i < m_ManipulatedSlots.Count; i++)
				{
					m_ManipulatedSlots[i].LocalPosY += multiplier * -1 * Time.deltaTime * m_FinalBounceIntensity;

					//Snap to grid, should not pass default position
					//Allow go past only when final position needs to be overshot
					if ((m_SpinDirection == SpinDirection.Down && m_ManipulatedSlots[i].LocalPosY > m_ManipulatedSlots[i].DefaultPosition.y) ||
						(m_SpinDirection == SpinDirection.Up && m_ManipulatedSlots[i].LocalPosY < m_ManipulatedSlots[i].DefaultPosition.y))
					{
						m_ManipulatedSlots[i].LocalPosY = m_ManipulatedSlots[i].DefaultPosition.y;
					}
				}

				m_BounceFinalEffectRemainingTime -= Time.deltaTime;

				if (m_BounceFinalEffectRemainingTime <= 0)
				{
					// CompleteSpin runs once per slot, but it clears m_OnComplete after the first
					// call, so the callback fires once.
					for (int i = 0; i < m_ManipulatedSlots.Count; i++)
					{
						CompleteSpin();
					}
				}
			}
			else
			{
				//go through all slots needing spin and update position depending on spinning state
				List<SpriteBaseGridSlot> threesholdSurpassed = null;
				// Records whether each slot was past rest before this frame's move. The list is
				// reordered together with m_ManipulatedSlots so its indices stay matched for the
				// lap check below.
				List<bool> prevVisualDefaultPos = new List<bool>();
				// Speed × deltaTime in the spin direction; 60 units/s at 1/60 s moves one unit.
				var step = multiplier * Time.deltaTime * m_SpinSpeed;
				for (int i = 0; i < m_ManipulatedSlots.Count; i++)
				{
					SpriteBaseGridSlot slot = m_ManipulatedSlots[i];
					prevVisualDefaultPos.Add(IsPastDefaultPos(slot));
					slot.LocalPosY += step;
					if (SlotPastThreshold(slot.LocalPosY))
					{
						threesholdSurpassed ??= new List<SpriteBaseGridSlot>(m_Slots.Count);
						threesholdSurpassed.Add(slot);
					}
				}

				if (threesholdSurpassed != null)
				{
					// Going from last to first and inserting at the front keeps the wrapped slots'
					// relative order. Each one is stacked m_TopMovePosition.y beyond whichever
					// slot is currently first.
					for (int i = threesholdSurpassed.Count - 1; i >= 0; i--)
					{
						threesholdSurpassed[i].LocalPosY = m_ManipulatedSlots[0].LocalPosY + m_TopMovePosition.y;
						int index = m_ManipulatedSlots.IndexOf(threesholdSurpassed[i]);
						SpriteBaseGridSlot slot = threesholdSurpassed[i];
						m_ManipulatedSlots.Remove(slot);
						m_ManipulatedSlots.Insert(0, slot);
						bool prev = prevVisualDefaultPos[index];
						prevVisualDefaultPos.RemoveAt(index);
						prevVisualDefaultPos.Insert(0, prev);

						threesholdSurpassed[i].DisableBlurSymbols();

						// On the last lap the real result is shown; with 3 slots, reel 2 and
						// IndexInReelStrip 1, that reads symbols[7]. Earlier laps show a dimmed
						// strip symbol. In both cases p12 gets coin text 15 and any other symbol
						// gets -1.
						if (m_SpunSlots == NumberOfSpins - 1)
						{
							var symbol = Singleton<AbstractGameController>.Instance.Grid.currentData.symbols[threesholdSurpassed[i].IndexInReelStrip + m_Slots.Count * m_ReelIndex];
							threesholdSurpassed[i].SetSymbol(symbol);
							threesholdSurpassed[i].SetCoinText(symbol == SymbolType.p12 ? 15 : -1);
						}
						else
						{
							threesholdSurpassed[i].EnableDimSymbol(m_ReelStripSymbols[m_CurrentReelStripSymIndexTop], false);
							threesholdSurpassed[i].SetCoinText(m_ReelStripSymbols[m_CurrentReelStripSymIndexTop] == SymbolType.p12 ? 15 : -1);
						}
					}
				}

				//check if current iteration has surpassed last spin target
				for (int i = 0; i < m_ManipulatedSlots.Count; i++)
				{
					SpriteBaseGridSlot slot = m_ManipulatedSlots[i];
					bool nextVisualDefaultPos = IsPastDefaultPos(slot);
					// Counts only the frame where slot 0 goes from not past to past rest, so each
					// pass counts once.
					if (!prevVisualDefaultPos[i] && nextVisualDefaultPos && slot.IndexInReelStrip == 0)
					{
						m_SpunSlots++;
						if (!m_DoFinalBounceEffect && m_SpunSlots == NumberOfSpins - 1)
						{
							DisableAllSpines(slot);
						}
						// With the final bounce, every slot jumps to rest + intensity × time in
						// the spin direction and the timer starts, so the next frame enters the
						// final-bounce branch.
						if (m_SpunSlots >= NumberOfSpins)
						{
							for (int j = 0; j < m_Slots.Count; j++)
							{
								if (!m_DoFinalBounceEffect)
								{
									CompleteSpin();
								}
								else
								{
									var multipliedBounceIntensity = (m_FinalBounceIntensity * m_FinalBounceEffectTime) * multiplier; ;
									m_Slots[j].LocalPosY = m_Slots[j].DefaultPosition.y + multipliedBounceIntensity;
									m_BounceFinalEffectRemainingTime = m_FinalBounceEffectTime;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Invokes and clears the callback, ends the spin, fades the anticipation sprite and
		/// returns every slot to its rest y.
		/// </summary>
		private void CompleteSpin()
		{
			m_OnComplete?.Invoke(m_ReelIndex);
			m_OnComplete = null;
			m_IsSpinning = false;
			this.HideAnticipationFx();

			for (int i = 0; i < m_Slots.Count; i++)
			{
				m_Slots[i].LocalPosY = m_Slots[i].DefaultPosition.y;
				m_Slots[i].LocalPosY = m_Slots[i].DefaultPosition.y;
				m_Slots[i].DisableBlurSymbols();
			}
		}

		/// <summary>
		/// Strictly beyond rest in the spin direction, below for Down and above for Up; being
		/// exactly at rest counts as not past.
		/// </summary>
		private bool IsPastDefaultPos(SpriteBaseGridSlot slot)
		{
			return (m_SpinDirection == SpinDirection.Down && slot.LocalPosY < slot.DefaultPosition.y) || (m_SpinDirection == SpinDirection.Up && slot.DefaultPosition.y < slot.LocalPosY);
		}

		/// <summary>
		/// Inclusive: a slot exactly at m_FinalMovePosition.y wraps.
		/// </summary>
		private bool SlotPastThreshold(float slotPos)
		{
			if (m_SpinDirection == SpinDirection.Down)
			{
				return slotPos <= m_FinalMovePosition.y;
			}
			else
			{
				return slotPos >= m_FinalMovePosition.y;
			}
		}

		protected override void StepComplete()
        {
        }
	}
}
