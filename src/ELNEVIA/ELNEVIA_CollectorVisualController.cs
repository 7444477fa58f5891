using _Core._Scripts.Utility;
using com.telbeno.common.log;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine.VFX;

namespace ELNEVIA
{
	public class ELNEVIA_CollectorVisualController : MonoBehaviour
	{
		static readonly ILog log = LoggerFactory.getLogger(typeof(ELNEVIA_CollectorVisualController));

		public ChestLevelData ChestData => chestLevelData;
		
		[Serializable]
		public class ChestLevelData
		{
			public SkeletonAnimation chestSkeleton;
			public SkeletonAnimation zapSkeleton;
			
			[SerializeField]
			private List<AnimationReferenceAsset> LevelTransitionAnimations;
			[SerializeField]
			private List<AnimationReferenceAsset> WinAnimations;
			[SerializeField]
			private List<AnimationReferenceAsset> IdleAnimations;
			[SerializeField]
			private List<AnimationReferenceAsset> triggerAnimation;
			
			[Serializable]
			private struct ZapCoordPair
			{
				public Vector2Int Coord;
				public AnimationReferenceAsset zapAnim;
			}
			
			[SerializeField]
			private List<ZapCoordPair> Zaps;
			[SerializeField]
			private List<CustomAudioClip> CollectorLevelUpCustomAudioClips;
			[SerializeField]
			private CustomAudioClip zapSFX;
			[SerializeField]
			private List<CustomAudioClip> fillUpCustomAudioClip;
			[SerializeField]
			private float m_zapInterval;
			
			private int animIndex = 0;

			public int ChestFillIndex => animIndex;

			const float START_DELAY_MAX = 1.5f;
			
			public Action<Vector2Int> OnAnimComplete;
			
			public void ResetAnim() { 
				animIndex = 0; 
				PlayIdle();
			}

			public void FillChest()
			{
				chestSkeleton.AnimationState.SetAnimation(0, triggerAnimation[animIndex], false);
			}

			public IEnumerator PlayLevelUpAnimation(Vector2Int coord)
			{
				animIndex++;

				if (animIndex >= LevelTransitionAnimations.Count)
				{
					animIndex = LevelTransitionAnimations.Count - 1;
					yield return PlayWinAnimation(coord);
					yield break;
				}			
				
				var currentZapAnim = GetZapAnim(coord);
				if (currentZapAnim)
				{
					zapSkeleton.ClearState();
					zapSkeleton.AnimationState.SetAnimation(0, currentZapAnim, false);
					yield return new WaitForSpineAnimationComplete(zapSkeleton.AnimationState.GetCurrent(0));
					zapSFX.Play();
				}

				CollectorLevelUpCustomAudioClips[animIndex]?.Play();

				chestSkeleton.AnimationState.SetAnimation(0, LevelTransitionAnimations[animIndex], false);
				chestSkeleton.AnimationState.AddAnimation(0, IdleAnimations[animIndex], true, 0);
				yield return YieldInstructionUtility.RequestWaitForSeconds(1.0f);
				OnAnimComplete?.Invoke(coord);
			}

			public void PlayIdleLevel(int level)
			{
				animIndex = level;
				chestSkeleton.AnimationState.ClearTracks();
				chestSkeleton.AnimationState.SetAnimation(0, IdleAnimations[animIndex], true);
			}
			
			public IEnumerator PlayWinAnimation(Vector2Int coord)
			{
				var currentZapAnim = GetZapAnim(coord);
				if (currentZapAnim)
				{
					zapSkeleton.ClearState();
					zapSkeleton.AnimationState.SetAnimation(0, currentZapAnim, false);
					yield return new WaitForSpineAnimationComplete(zapSkeleton.AnimationState.GetCurrent(0));
					zapSFX.Play();
				}
				
				chestSkeleton.AnimationState.ClearTracks();
				chestSkeleton.AnimationState.SetAnimation(0, WinAnimations[animIndex], false);
				fillUpCustomAudioClip[animIndex].Play();
				chestSkeleton.AnimationState.AddAnimation(0, IdleAnimations[animIndex], true, 0);
				yield return YieldInstructionUtility.RequestWaitForSeconds(1.0f);
				OnAnimComplete?.Invoke(coord);
			}
			
			public void PlayIdle()
			{
				chestSkeleton.AnimationState.SetAnimation(0, IdleAnimations[animIndex], true);
			}
			
			private AnimationReferenceAsset GetZapAnim(Vector2Int coord)
			{
				AnimationReferenceAsset anim = null;
				foreach (ZapCoordPair z in Zaps)
				{
					if (coord == z.Coord)
						anim = z.zapAnim;
				}
				return anim;
			}
		}

		float vfxTriggerDelay = 0.75f;
		[SerializeField]
		private ChestLevelData chestLevelData = null;
		[SerializeField]
		private CustomAudioClip m_InstantRichesCoinShowerAudio;
		[SerializeField]
		private string lightColor;
		[SerializeField]
		private float collectDelaySeconds;
	
		[Serializable]
		public struct CollectorVisualConfig
		{
			public CanvasGroup CanvasGroup;
			public PlayableDirector Director;
			public VisualEffect triggerVfx;
		}

		public event Action EvtStateUpdated;

		TimedEvents collectEvents = new TimedEvents();

		int CoinsToNextLevel = 2;
		int availableCollectorIndex;
		float vfxEndDelay = 3f;

		public Action OnCollectFinished;

		[Header("SFX")]
		[SerializeField] private CustomAudioClip coinMovementCustomAudioClip;
		[SerializeField] private CustomAudioClip coinLandCustomAudioClip;

		int coinIdx;
		private CabinetLightController cabinetLightController;

		public event Action<Vector2Int> EvtCollectFinished;

		void Start()
		{
			cabinetLightController = Singleton<AbstractGameLayout>.InstanceAs<GameLayout>().cabinetLightController;
			chestLevelData.PlayIdle();
			CoinsToNextLevel = UnityEngine.Random.Range(2, 5);
		}

		void Update()
		{
			collectEvents.ProcessEvents();
		}

		public void FillChest()
		{
			chestLevelData.FillChest();
			Singleton<SoundManager>.Instance.PlaySingle(m_InstantRichesCoinShowerAudio);
		}

		public void CollectSlot(ELNEVIA_GridSlot slot, Vector2Int coordinate, int coinIndex)
		{
			var currentSlotSymbol = slot.SlotSymbol;
			StartCoroutine(CollectRoutine(slot, coordinate));
			collectEvents.AddTimedEvent($"Slot_Collect_{coordinate}", collectDelaySeconds * coinIndex, slot.Collect, false);		
		}

		IEnumerator CollectRoutine(ELNEVIA_GridSlot slot, Vector2Int coordinates)
		{
			coinMovementCustomAudioClip?.Play();
			cabinetLightController.PlaySequence(lightColor, "BaseGame_Idle", 2.5f);
			yield return StartCoroutine(UpdateCollectorFeedback(coordinates));
			EvtStateUpdated?.Invoke();
		}

		IEnumerator UpdateCollectorFeedback(Vector2Int coordinates)
		{
			chestLevelData.OnAnimComplete = (Vector2Int a) => { EvtCollectFinished?.Invoke(a); coinLandCustomAudioClip?.Play(); };
			coinIdx ++;
			if (coinIdx >= CoinsToNextLevel)
			{
				coinIdx = 0;
				yield return StartCoroutine(chestLevelData.PlayLevelUpAnimation(coordinates));
			}
			else
			{
				yield return StartCoroutine(chestLevelData.PlayWinAnimation(coordinates));
			}
			
			OnCollectFinished?.Invoke();
		}

		public void ResetChest()
		{
			chestLevelData.ResetAnim();
			OnCollectFinished?.Invoke();
		}

		public void ForceState(int collectCount)
		{
			EvtStateUpdated?.Invoke();
		}

		public void UpdateCollectorState(int chestLevel)
		{
			chestLevelData.PlayIdleLevel(chestLevel);
		}
	}
}
