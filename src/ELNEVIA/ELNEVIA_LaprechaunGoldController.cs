/*
 * Runs a bonus round: each play in the freeplays data is revealed on a randomly chosen slot,
 * multiplier plays zap and multiply the coin plays, and the win collector sums slot prizes into
 * the total win text. Setup resets the slot pool and the total and fills the jackpot labels.
 * MainRoutine records each play's slot in playIndexToSlotIndex before revealing it and advances
 * lastRevealIndex after. Skip stops the running bonus coroutine and uses that same state to map
 * unrevealed plays onto the remaining slots, repaint every result at once and end two seconds
 * later. EndRoutine clears the coins and restores the base game UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using Random = UnityEngine.Random;
using SlotsGame.SharedResources;

namespace ELNEVIA
{
	public class ELNEVIA_LaprechaunGoldController:ELNEVIA_BonusBase
	{
		/// <summary>
		/// Win meter transforms with on- and off-screen positions; EmptyAreaAboveGrid tweens only
		/// their local Y between the two.
		/// </summary>
		[SerializeField] private List<TweenerDataTypeTransform> m_WinMeters = new List<TweenerDataTypeTransform>();
		
		[Header("References")] 
		[SerializeField] private GameObject bonusParent;
		[SerializeField] private GameObject baseGrid;
		[SerializeField] private ELNEVIA_LeprechaunCharacterBehaviour laprechaunGoldController;
		[SerializeField] private List<ELNEVIA_LeprechaunsGoldSlot> slots;
		[SerializeField] private Spine.Unity.SkeletonAnimation m_zapsAnimation;
		[SerializeField] private Spine.Unity.AnimationReferenceAsset[] m_zapAnimations;
		[SerializeField] private GameObject[] m_particlesZaps;
		[SerializeField] private GameObject featureBtnBar;
		[SerializeField] private GameObject baseGameBtnBar;
		[SerializeField] private ELNEVIA_WinCollector winCollector;
		[SerializeField] protected TMP_Text totalWinText;
		[SerializeField] private Spine.Unity.SkeletonAnimation welcomePopup;
		[SerializeField] private Spine.Unity.AnimationReferenceAsset welcomeIntroPopup;
		[SerializeField] private Spine.Unity.AnimationReferenceAsset welcomeLoopPopup;
		[SerializeField] private Spine.Unity.AnimationReferenceAsset welcomeOutroPopup;
		
		[SerializeField] private GameObject[] baseGameObjs;
		
		[SerializeField] private List<SymbolType> jackpotSymbols;
		[SerializeField] private List<TextMeshPro> jackpotTexts;
		/// <summary>
		/// Time scale for the welcome outro animation started at the beginning of MainRoutine.
		/// </summary>
		[SerializeField] private float animationSpeed;
		[SerializeField] private ELNEVIA_CollectorVisualController potVisualController;
		[SerializeField] private Vector3 coinShowerPosition;
		[SerializeField] private ParticleSystem baseCoinShowerPFX;
		[SerializeField] private CustomAudioClip m_CoinLandCustomAudioClip;
		[SerializeField] private CustomAudioClip skipButtonClickedCustomAudioClip;
		
		/// <summary>
		/// Animation name prefixes returned by GetAnimName; MULTIPLER is also compared against the
		/// raw bonus value to find multiplier plays.
		/// </summary>
		private const string COIN = "Coin_win_";
		private const string POOPER = "finnegan_";
		private const string GRAND = "Grand_win_";
		private const string MAJOR = "Major_win_";
		private const string MINI = "Mini_win_";
		private const string MINOR = "Minor_win_";
		private const string MULTIPLER = "Multipler";
		private const string MULTIPLIER = "Multiplier_";
		
		public System.Collections.ObjectModel.ReadOnlyCollection<SymbolType> JackpotSymbols => jackpotSymbols.AsReadOnly();
		/// <summary>
		/// One shared wait object for the pot fill delay, reused on every run.
		/// </summary>
		private static readonly WaitForSeconds BasePotFillDelay  = new WaitForSeconds(2.5f);
		
		/// <summary>
		/// Slot indices still free to receive a play; Setup refills it with 0 to slots.Count-1 and
		/// each reveal removes the slot it takes.
		/// </summary>
		private List<int> availableIndex = new List<int>();
		
		/// <summary>
		/// Set by the first Skip so repeated clicks don't rerun the skip reveal.
		/// </summary>
		private bool isSkipped;
		
		private int totalWinning;
		/// <summary>
		/// Index of the last play whose reveal finished; -1 means none, and Skip assigns slots from
		/// the next index on.
		/// </summary>
		private int lastRevealIndex = -1;
		/// <summary>
		/// Play index to slot index; MainRoutine writes an entry before the reveal coroutine
		/// starts, so a play being revealed when Skip runs already has its slot.
		/// </summary>
		private Dictionary<int, int> playIndexToSlotIndex = new Dictionary<int, int>();
		protected override void Awake()
		{
			base.Awake();
			// Each prize the collector reports is added to the running total through
			// UpdateWinning.
			m_SkipButton.onClick.AddListener(Skip);
			winCollector.OnCollectPrize += UpdateWinning;
		}
		public override void Setup()
		{
			base.Setup();
			// Skip stays disabled until the spell animation in MainRoutine finishes.
			m_SkipButton.Disabled = true;
			
			totalWinning = 0;
			// With the total reset to 0 this adds nothing and hides the total text, which only
			// shows above 0.
			UpdateWinning(totalWinning);
			
			isSkipped = false;
			availableIndex.Clear();
			for (int i = 0; i < slots.Count; i++)
			{
				availableIndex.Add(i);
			}

			FeatureStart();
			
			// jackpotTexts is indexed in step with jackpotSymbols, so it needs at least as many
			// entries; a symbol with no paytable element keeps its label text.
			for (int i = 0; i < jackpotSymbols.Count; i++)
			{
				PaytableElement paytableElement = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable().GetPaytableElement(jackpotSymbols[i], true);
				if (paytableElement != null)
				{
					jackpotTexts[i].text = PulltabsUtility.FormatCash(paytableElement.prize);
				}
			}
			
		}

		protected override IEnumerator MainRoutineInternal()
		{
			// Fills the chest and plays the coin shower at its set position, then waits 2.5 s
			// before the base class routine runs.
			potVisualController.FillChest();
			baseCoinShowerPFX.transform.localPosition = coinShowerPosition;
			baseCoinShowerPFX.Play();
			yield return BasePotFillDelay;
			yield return base.MainRoutineInternal();
		}

		/// <summary>
		/// With true, tweens the meters on screen over one second and hides the base game objects;
		/// with false, only tweens them off screen, leaving FeatureEnd to re-enable the objects.
		/// The tweens are not awaited, so the coroutine ends after one frame.
		/// </summary>
		IEnumerator EmptyAreaAboveGrid(bool empty)
		{
			if (empty)
			{
				m_WinMeters.ForEach(x => x.Obj.DOLocalMoveY(x.OnScreenPos.y, 1));
				foreach (var obj in baseGameObjs)
				{
					obj.SetActive(false);
				}
			}
			else
			{
				m_WinMeters.ForEach(x => x.Obj.DOLocalMoveY(x.OffScreenPos.y, 1));
			}
			yield return null;
		}
		protected override void Skip()
		{
			// Audio, zap clearing and hiding the popup happen on every call; everything after the
			// isSkipped guard runs once.
			skipButtonClickedCustomAudioClip?.Play();
			m_zapsAnimation.ClearState();
			welcomePopup.gameObject.SetActive(false);
			if (isSkipped)
				return;
			isSkipped = true;
			base.Skip();
			if (bonusMainCoroutine != null)
				StopCoroutine(bonusMainCoroutine);
			
			// The multiplier comes from the first play whose bonus is MULTIPLER; it stays 1 when
			// there is none or that play has no prize, and TryParse sets it to 0 when the prize is
			// not an integer.
			int multiplier = 1;
			int playsCount = m_GridData.freeplaysData.PlaysCount;
			int slotsCount = slots.Count;
			for(int i=0; i < playsCount; i++) {
				AbstractGridData playsData = m_GridData.freeplaysData.plays[i];
				if(playsData.gameplayRawData.ContainsKey("bonus") && playsData.gameplayRawData["bonus"].ToString() == MULTIPLER) {
					if (!playsData.gameplayRawData.ContainsKey("prize")) break;
					int.TryParse(playsData.gameplayRawData["prize"].ToString(), out multiplier);
					break;
				}
			}
			// Works on a copy of the free slots. Example: with 5 plays and 8 slots, skipping while
			// play 2 reveals leaves lastRevealIndex at 1; play 2 is already mapped, so only plays
			// 3 and 4 draw random slots from the remaining five.
			List<int> unrevealedSlotIndices = new List<int>(availableIndex);
			// Plays beyond the slot count never get a slot here.
			int revealLimit = Mathf.Min(playsCount, slotsCount);
			for(int i = lastRevealIndex + 1; i < revealLimit; i++) {
				if(!playIndexToSlotIndex.ContainsKey(i) && unrevealedSlotIndices.Count > 0) {
					int randomSlotIndex = unrevealedSlotIndices.GetRandom();
					unrevealedSlotIndices.Remove(randomSlotIndex);
					playIndexToSlotIndex[i] = randomSlotIndex;
				}
			}
			
			// Paints every mapped play: coin prizes are multiplied, the multiplier play shows its
			// own value on the coin animation, and other bonuses show their own animation and
			// prize; a missing prize reads as 0, or 1 for the multiplier.
			foreach(var kvp in playIndexToSlotIndex) {
				int playIndex = kvp.Key;
				int slotIndex = kvp.Value;
				if(slotIndex >= 0 && slotIndex < slotsCount && playIndex >= 0 && playIndex < playsCount)
				
				{    AbstractGridData playsData = m_GridData.freeplaysData.plays[playIndex];
					if(playsData.gameplayRawData.ContainsKey("bonus"))
					{
						string bonusName = playsData.gameplayRawData["bonus"].ToString();
						if (bonusName == "Coin") {
							// Apply multiplier from multiplier slot if it exists
							int basePrize = 0;
							if(playsData.gameplayRawData.ContainsKey("prize")) {
								int.TryParse(playsData.gameplayRawData["prize"].ToString(), out basePrize);
							}
							int prize = basePrize * multiplier;
							slots[slotIndex].ShowCoin(GetAnimName("Coin"), prize);
						} 
						else if (bonusName == MULTIPLER) {
							int prizeValue = 1;
							if(playsData.gameplayRawData.ContainsKey("prize")) {
								int.TryParse(playsData.gameplayRawData["prize"].ToString(), out prizeValue);
							}
							slots[slotIndex].ShowCoin(GetAnimName("Coin"), prizeValue);
						}
						else {
							int prize = 0;
							if(playsData.gameplayRawData.ContainsKey("prize")) {
								int.TryParse(playsData.gameplayRawData["prize"].ToString(), out prize);
							}
							slots[slotIndex].ShowCoin(GetAnimName(bonusName), prize);
						}
					}
				}
			}
			// The validation only logs; FixSlotMappingAndDisplay then resolves shared slots and
			// repaints every mapped play, so slots painted above are painted again with the final
			// mapping.
			ValidateSlotMapping();
			FixSlotMappingAndDisplay();
			// Adds the grid's total prize to whatever the collector has already added.
			UpdateWinning(m_GridData.totalPrize);
			// EndBonus starts EndRoutine two seconds later.
			Invoke(nameof(EndBonus),2f);
		}
		/// <summary>
		/// Logs a warning for each play below min(plays, slots) without a slot and for each slot
		/// held by more than one play; the mapping is left unchanged.
		/// </summary>
		private void ValidateSlotMapping() {
			int playsCount = m_GridData.freeplaysData.PlaysCount;
			int slotsCount = slots.Count;
			int revealLimit = Mathf.Min(playsCount, slotsCount);
			for(int i = 0; i < revealLimit; i++) {
				if(!playIndexToSlotIndex.ContainsKey(i)) {
					Debug.LogWarning($"Play index {i} is not mapped to any slot after skip!");
				}
			}
			var assignedSlots = new HashSet<int>();
			foreach(var slotIndex in playIndexToSlotIndex.Values) {
				if(!assignedSlots.Add(slotIndex)) {
					Debug.LogWarning($"Slot index {slotIndex} is assigned to multiple plays after skip!");
				}
			}
			var assignedPlays = new HashSet<int>();
			foreach(var playIndex in playIndexToSlotIndex.Keys) {
				if(!assignedPlays.Add(playIndex)) {
					Debug.LogWarning($"Play index {playIndex} is assigned to multiple slots after skip!");
				}
			}
		}
		/// <summary>
		/// Brings the mapping to one play per slot, then repaints every mapped play below
		/// min(plays, slots).
		/// </summary>
		private void FixSlotMappingAndDisplay() {
			int playsCount = m_GridData.freeplaysData.PlaysCount;
			int slotsCount = slots.Count;
			int revealLimit = Mathf.Min(playsCount, slotsCount);
			Debug.Log("Slot Mapping After Validation:");
			foreach(var kvp in playIndexToSlotIndex) {
				Debug.Log($"Play {kvp.Key} -> Slot {kvp.Value}");
			}
			// Groups plays by slot; for each shared slot the first play in its group keeps it and
			// the others are unmapped.
			var slotToPlays = new Dictionary<int, List<int>>();
			foreach(var kvp in playIndexToSlotIndex) {
				if(!slotToPlays.ContainsKey(kvp.Value)) {
					slotToPlays[kvp.Value] = new List<int>();
				}
				slotToPlays[kvp.Value].Add(kvp.Key);
			}
			var playsToRemove = new List<int>();
			foreach(var kvp in slotToPlays) {
				var plays = kvp.Value;
				if(plays.Count > 1) {
				
					for(int i = 1; i < plays.Count; i++) {
						playsToRemove.Add(plays[i]);
						playIndexToSlotIndex.Remove(plays[i]);
						Debug.LogWarning($"Removed duplicate: Play {plays[i]} from Slot {kvp.Key}");
					}
				}
			}
			// Unmapped plays, followed by the removed ones, are paired in order with free slots in
			// ascending index order; plays left over once free slots run out stay unmapped and are
			// not repainted.
			var missingPlays = new List<int>();
			var assignedSlots = new HashSet<int>(playIndexToSlotIndex.Values);
			var availableSlots = new List<int>();
			for(int i = 0; i < revealLimit; i++) {
				if(!playIndexToSlotIndex.ContainsKey(i)) {
					missingPlays.Add(i);
				}
			}
			for(int i = 0; i < slotsCount; i++) {
				if(!assignedSlots.Contains(i)) {
					availableSlots.Add(i);
				}
			}
			missingPlays.AddRange(playsToRemove);
			for(int i = 0; i < missingPlays.Count && i < availableSlots.Count; i++) {
				playIndexToSlotIndex[missingPlays[i]] = availableSlots[i];
				Debug.Log($"Fixed: Play {missingPlays[i]} assigned to Slot {availableSlots[i]}");
			}
			for(int i = 0; i < revealLimit; i++) {
				if(playIndexToSlotIndex.TryGetValue(i, out int slotIndex) && slotIndex >= 0 && slotIndex < slotsCount) {
					AbstractGridData playsData = m_GridData.freeplaysData.plays[i];
					string bonusName = playsData.gameplayRawData.ContainsKey("bonus") ? playsData.gameplayRawData["bonus"].ToString() : "";
					int prizeValue = 0;
					if(playsData.gameplayRawData.ContainsKey("prize")) {
						int.TryParse(playsData.gameplayRawData["prize"].ToString(), out prizeValue);
					}
					// Coin prizes use the same first-multiplier-play rule as Skip.
					if(bonusName == "Coin"){
						int multiplier = 1;
						for(int j = 0; j < playsCount; j++) {
							AbstractGridData multPlaysData = m_GridData.freeplaysData.plays[j];
							if(multPlaysData.gameplayRawData.ContainsKey("bonus") && 
							   multPlaysData.gameplayRawData["bonus"].ToString() == MULTIPLER) {
								if (!multPlaysData.gameplayRawData.ContainsKey("prize")) break;
								int.TryParse(multPlaysData.gameplayRawData["prize"].ToString(), out multiplier);
								break;
							}
						}
						prizeValue = prizeValue * multiplier;
					} 
					slots[slotIndex].ShowCoin(GetAnimName(bonusName), prizeValue);
				}
			}
		}
		/// <summary>
		/// Adds rather than sets: collector calls with 100 then 250 leave 350 shown; the text is
		/// hidden while the total is 0 or less.
		/// </summary>
		private void UpdateWinning(int winning)
		{
			totalWinning += winning;
			totalWinText.gameObject.SetActive(totalWinning > 0);
			totalWinText.SetText(totalWinning.FormatCash());
		}
		/// <summary>
		/// Target of the delayed Invoke from Skip.
		/// </summary>
		private void EndBonus()
		{
			StartCoroutine(EndRoutine());
		}

		/// <summary>
		/// Maps a raw bonus name to its animation prefix; unknown names give an empty string.
		/// </summary>
		private string GetAnimName(string bonusName)
		{
			switch (bonusName)
			{
				case "Coin":
					return COIN;
				case "Mini":
					return MINI;
				case "Minor":
					return MINOR;
				case "Major":
					return MAJOR;
				case "Grand":
					return GRAND;
				case "Pooper":
					return POOPER;
				case MULTIPLER:
					return MULTIPLER;
				// Used by MainRoutine to show a multiplier slot after its zaps have landed.
				case "Multiplier_Ended":
					return MULTIPLIER;
				default:
					return "";
			}
		}
		public override void StartBonus(int prize)
		{
			base.StartBonus(prize);
			
		}
		protected override IEnumerator MainRoutine()
		{
			// Plays the welcome outro at animationSpeed and clears the zap track before the spell
			// animation.
			welcomePopup.state.SetAnimation(0, welcomeOutroPopup, false).TimeScale = animationSpeed;
			m_zapsAnimation.state.ClearTrack(0);
			yield return laprechaunGoldController.PlaySpellAnimation();
			m_SkipButton.Disabled = false;
			
			for (int i = 0; i < m_GridData.freeplaysData.PlaysCount; i++)
			{
				
				// Each play takes one random free slot; the mapping is written before the reveal
				// so Skip can see it mid-reveal.
				int randomSlotIndex = availableIndex.GetRandom();
				availableIndex.Remove(randomSlotIndex);
				playIndexToSlotIndex[i] = randomSlotIndex;
				
				yield return PlayZapAndReveal(randomSlotIndex, i);
				// Marks the play finished only after its reveal coroutine returns.
				lastRevealIndex = i;
				yield return WaitForSecondsCustom.Get(1, true);
			}
			// Second pass: each mapped multiplier play zaps every mapped coin play and multiplies
			// its prize. Each pass starts from the raw coin prize, not from a value multiplied by
			// an earlier pass.
			for(int i = 0; i < m_GridData.freeplaysData.PlaysCount; i++) {
				AbstractGridData gridData = m_GridData.freeplaysData.plays[i];
				if(gridData.gameplayRawData.ContainsKey("bonus") && gridData.gameplayRawData["bonus"].ToString() == MULTIPLER) {
					int multiplier = 1;
					if (gridData.gameplayRawData.ContainsKey("prize")) {
						int.TryParse(gridData.gameplayRawData["prize"].ToString(), out multiplier);
					}
					if(playIndexToSlotIndex.TryGetValue(i, out int multiSlotIndex)) {
						var multiplierSlot = slots[multiSlotIndex];
						var zapCoroutines = new List<Coroutine>();
						var coinRevealData = new List<(ELNEVIA_LeprechaunsGoldSlot slot, int prizeWithMultiplier)>();
						int particleIndex = 0; 
						for(var j = 0; j < m_GridData.freeplaysData.PlaysCount; j++) {
							AbstractGridData coinGridData = m_GridData.freeplaysData.plays[j];
							if(coinGridData.gameplayRawData.ContainsKey("bonus") && 
							   coinGridData.gameplayRawData["bonus"].ToString() == "Coin") {
								int coinPrize = 0;
								if(coinGridData.gameplayRawData.ContainsKey("prize")) {
									int.TryParse(coinGridData.gameplayRawData["prize"].ToString(), out coinPrize);
								}
								var prize = coinPrize * multiplier;
								
								if(playIndexToSlotIndex.TryGetValue(j, out int slotIndex)) {
									var coinSlot = slots[slotIndex];
									// Only as many coins as there are zap particles get a zap;
									// every coin gets the multiplied value.
									if (particleIndex < m_particlesZaps.Length) {
										var particle = m_particlesZaps[particleIndex++];
										zapCoroutines.Add(StartCoroutine(AnimateZapToCoin(particle,multiplierSlot.transform, coinSlot.transform , 0.5f)));
									}
									coinRevealData.Add((coinSlot, prize));
								}
							}
						}
						// Waits for every parallel zap before showing any multiplied value, then
						// marks the multiplier slot ended and pauses two seconds.
						foreach (var zapCoroutine in zapCoroutines)
						{
							yield return zapCoroutine;
						}
						foreach (var data in coinRevealData)
						{
							data.slot.ShowCoin(GetAnimName("Coin"), data.prizeWithMultiplier);
						}
						multiplierSlot.ShowCoin(GetAnimName("Multiplier_Ended"), multiplier);
						yield return new WaitForSeconds(2f);
					}
				}
			}
			
			// Skip is disabled before collection so it cannot run during it.
			m_SkipButton.Disabled = true;
			
			// Runs on the collector's own component, so its Skip, which stops all of its
			// coroutines, would end the collection.
			yield return winCollector.StartCoroutine(winCollector.Collect(slots));
			yield return new WaitForSeconds(2.0f);
			StartCoroutine(EndRoutine());
		}
		/// <summary>
		/// Places the particle at the source, shows it, tweens it to the target with OutQuad over
		/// duration seconds and hides it once the tween completes.
		/// </summary>
		IEnumerator AnimateZapToCoin(GameObject zap, Transform from, Transform to, float duration)
		{
			zap.transform.position = from.position;
			zap.SetActive(true);
		
			yield return zap.transform.DOMove(to.position, duration)
				.SetEase(Ease.OutQuad)
				.WaitForCompletion();
		
			zap.SetActive(false);
			
		}
		/// <summary>
		/// Has no yield, so its body runs as soon as it is called, before the base enumerator is
		/// iterated; the meter tween coroutine is started and not awaited.
		/// </summary>
		protected override IEnumerator EndRoutine()
		{
			potVisualController.ResetChest();
			m_zapsAnimation.ClearState();
			StartCoroutine(EmptyAreaAboveGrid(false));
			// Clears every slot's coin and prize and hides its coin animation, so the next run
			// starts blank.
			DisableAndEnableCoins(false);
			FeatureEnd();
			return base.EndRoutine();
		}
		
		/// <summary>
		/// Swaps to the bonus view; FeatureEnd reverses it and also re-enables the base objects
		/// hidden by EmptyAreaAboveGrid.
		/// </summary>
		void FeatureStart()
		{
				bonusParent.SetActive(true);
				featureBtnBar.SetActive(true);
				baseGameBtnBar.SetActive(false);
				baseGrid.SetActive(false);
		}
		void FeatureEnd()
		{
				foreach (var obj in baseGameObjs)
				{
					obj.SetActive(true);
				}
				bonusParent.SetActive(false);
				featureBtnBar.SetActive(false);
				baseGameBtnBar.SetActive(true);
				baseGrid.SetActive(true);
		}
		/// <summary>
		/// Plays the zap animation at the slot's index in m_zapAnimations and waits its duration,
		/// or 0.5 s when that entry or its animation is missing.
		/// </summary>
		IEnumerator PlayZapAndReveal(int slotIndex, int playIndex)
		{
			if (m_zapAnimations != null && slotIndex < m_zapAnimations.Length && m_zapAnimations[slotIndex] != null)
			{
				m_zapsAnimation.AnimationState.SetAnimation(0,  m_zapAnimations[slotIndex], false);
				float zapDuration = m_zapAnimations[slotIndex].Animation != null ? m_zapAnimations[slotIndex].Animation.Duration : 0.5f;
				yield return WaitForSecondsCustom.Get(zapDuration,true);
			}
			else
			{
				yield return WaitForSecondsCustom.Get(0.5f,true);
			}
			m_CoinLandCustomAudioClip?.Play();
			// Unlike the skip paths, this reads bonus and prize directly and parses the prize with
			// int.Parse, so each play needs both keys and an integer prize.
			slots[slotIndex]
				.ShowCoin(GetAnimName(m_GridData.freeplaysData.plays[playIndex].gameplayRawData["bonus"].ToString()), 
					int.Parse(m_GridData.freeplaysData.plays[playIndex].gameplayRawData["prize"].ToString()));
			m_zapsAnimation.state.ClearTrack(0);
		}
		/// <summary>
		/// Clears the coin animation, prize text and CurrentPrize of every slot; isActive only
		/// decides whether the coin animation object stays visible.
		/// </summary>
		private void DisableAndEnableCoins(bool isActive)
		{
			for (int i = 0; i < slots.Count; i++)
			{
				slots[i].coinAnim.ClearState();
				slots[i].prizeText.text = "";
				slots[i].CurrentPrize = 0;
				slots[i].coinAnim.gameObject.SetActive(isActive);
			}
		}
		protected override IEnumerator TransitionInRoutineInternal()
		{
			// Moves the meters on screen and hides base objects, blanks the total, then plays the
			// welcome intro followed by its loop; touch is enabled 0.5 s in and the transition
			// ends 2 s later.
			yield return StartCoroutine(EmptyAreaAboveGrid(true));
			totalWinText.text = "";
			welcomePopup.gameObject.SetActive(true);
			welcomePopup.state.SetAnimation(0, welcomeIntroPopup, false);
			welcomePopup.state.AddAnimation(0, welcomeLoopPopup, true, 0f);
			yield return new WaitForSeconds(0.5f);
			EnableTouch();
			yield return new WaitForSeconds(2f);
		}
		protected override IEnumerator TransitionOutRoutineInternal()
		{
			// Nothing to animate on the way out; waits one frame.
			yield return null;
		}
		
	}
}
