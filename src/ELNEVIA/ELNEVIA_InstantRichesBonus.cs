/*
 * Plays the instant-win bonus on top of the shared bonus flow. MainRoutineInternal plays the
 * leprechaun's instant-win animation, waits 3.75 seconds, plays the character sound, fills the
 * pot, bursts the coin shower, waits 2.5 seconds and then hands over to the base routine.
 * MainRoutine dims the background, plays the Spine intro followed by a looping idle, and shows the
 * formatted prize. It records an "Instant Win" recall, holds for 3 seconds, and then plays the
 * outro. After that it starts EndRoutine, resets the chest and fades the background back out.
 * Setup clears the skeleton and the fade so the bonus can run again, and both transition routines
 * just wait one frame.
 */
using System.Collections;
using _Core._Scripts.Utility;
using ScriptsSharedByGames.Utils;
using Spine.Unity;
using TMPro;
using UnityEngine;

namespace ELNEVIA
{
    public class ELNEVIA_InstantRichesBonus : ELNEVIA_BonusBase
    {
        [SerializeField]
        private SkeletonAnimation m_InstantRichesSkeleton;

        [SerializeField]
        private AnimationReferenceAsset m_IntroInstantRiches;

        [SerializeField]
        private AnimationReferenceAsset m_LoopIdleInstantRiches;

        [SerializeField]
        private AnimationReferenceAsset m_OutroIdleInstantRiches;

        [SerializeField]
        private ELNEVIA_CollectorVisualController potVisualController;

        [SerializeField]
        private ELNEVIA_LeprechaunCharacterBehaviour leprechaunCharacter;

        [SerializeField]
        private TextMeshProUGUI prizeText;

        [SerializeField]
        private Vector3 coinShowerPosition;

        [SerializeField]
        private ParticleSystem coinShowerPFX;

        [SerializeField]
        private SpriteRenderer backgroundFade;

        [SerializeField]
        private float fadeSpeed;

        [SerializeField]
        private float fadeAlpha;

        [SerializeField]
        private CustomAudioClip m_InstantRichesWinAudio;

        [SerializeField]
        private CustomAudioClip m_InstantRichesCharacterAudio;

        private bool isContinueClicked = false;

        /// <summary>
        /// Both delays are created once and reused on each run instead of being built per call.
        /// </summary>
        private readonly WaitForSeconds basePotFillDelay = new WaitForSeconds(2.5f);
        private readonly WaitForSeconds zapDelay = new WaitForSeconds(3.75f);

        protected override void Start()
        {
            base.Start();
            prizeText.gameObject.SetActive(false);
            // A clear colour means the fade starts invisible and only appears when MainRoutine
            // fades it toward fadeAlpha.
            backgroundFade.color = Color.clear;
        }

        public override void Setup()
        {
            base.Setup();
            isContinueClicked = false;
            // Clearing the skeleton state means a new run does not resume the previous run's
            // outro.
            m_InstantRichesSkeleton.ClearState();
            backgroundFade.color = Color.clear;
        }

        protected override IEnumerator MainRoutine()
        {
            backgroundFade.DOFade(fadeAlpha, fadeSpeed, null);
            m_InstantRichesSkeleton.AnimationState.ClearTracks();
            m_InstantRichesSkeleton.state.SetAnimation(0, m_IntroInstantRiches, false);
            Singleton<SoundManager>.Instance.PlaySingle(m_InstantRichesWinAudio);
            prizeText.gameObject.SetActive(true);
            // The looping idle is queued on track 0 behind the intro, so it starts once the intro
            // ends rather than replacing it.
            m_InstantRichesSkeleton.state.AddAnimation(0, m_LoopIdleInstantRiches, true, 0.1f);
            // The prize is written after the label is activated, using the shared cash formatting.
            prizeText.text = PulltabsUtility.FormatCash(prize);
            Singleton<AbstractGameController>.Instance.TakeGameRecall("Instant Win", 1);
            // The prize display stays up for three seconds before the outro.
            yield return YieldInstructionUtility.RequestWaitForSeconds(3f, true, false);
            // The queued looping idle would otherwise keep playing, so the tracks are cleared
            // before the outro is set.
            m_InstantRichesSkeleton.AnimationState.ClearTracks();
            prizeText.gameObject.SetActive(false);
            m_InstantRichesSkeleton.state.SetAnimation(0, m_OutroIdleInstantRiches, false);
            // EndRoutine runs as its own coroutine, so the chest reset and the fade-out below
            // happen at once instead of after it finishes.
            StartCoroutine(EndRoutine());
            potVisualController.ResetChest();
            backgroundFade.DOFade(0, fadeSpeed, null);
        }

        protected override IEnumerator MainRoutineInternal()
        {
            leprechaunCharacter.PlayInstantWinAnimation();
            yield return zapDelay;
            Singleton<SoundManager>.Instance.PlaySingle(m_InstantRichesCharacterAudio);
            potVisualController.FillChest();
            // The coin shower is moved to its configured local position before playing, so each
            // burst starts from the same spot.
            coinShowerPFX.transform.localPosition = coinShowerPosition;
            coinShowerPFX.Play();
            yield return basePotFillDelay;
            yield return base.MainRoutineInternal();
        }

        protected override IEnumerator TransitionInRoutineInternal()
        {
            yield return null;
        }

        protected override IEnumerator TransitionOutRoutineInternal()
        {
            yield return null;
        }
    }
}
