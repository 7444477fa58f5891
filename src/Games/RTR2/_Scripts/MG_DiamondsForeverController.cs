using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    /// <summary>
    /// The Strike It Rich bonus (first entry of the game's bonus list). The picks controller and the
    /// coin manager run the round from its events; the third prize pick calls EndBonus. Skip and
    /// the normal end both finish through the transition out. Its Slots and Bounds are the bonus
    /// grid the collect manager visits.
    /// </summary>
    public class MG_DiamondsForeverController : BonusBase
    {
        private const float DelayBeforePicks = 1f;
        private const float DelayBeforeTransitionOut = 2f;

        public RTR_DiamondForeverLayout layout;

        [SerializeField] private List<RTR_DiamondSlot> slots = new List<RTR_DiamondSlot>();
        [SerializeField] private Vector2Int bounds = new Vector2Int(5, 3);

        public List<RTR_DiamondSlot> Slots => slots;
        public Vector2Int Bounds => bounds;

        public event Action OnSetup;
        public event Action OnStart;
        public event Action OnSkipEvent;
        public event Action OnBonusProgressEnded;
        public event Action OnStartEndBonusRoutine;
        /// <summary>
        /// Raised with a jackpot symbol name; this bonus pays through its prize and raises none.
        /// </summary>
        public event Action<string> OnJackpotWin;

        private bool ending;

        protected void Awake()
        {
            layout.SkipButton.onClickEvent += Skip;
        }

        public override void Setup()
        {
            ending = false;
            layout.Setup(0);
            OnSetup?.Invoke();
        }

        public override void StartBonus(int prize)
        {
            base.StartBonus(prize);
            OnStart?.Invoke();
            StartCoroutine(StartTransitionInRoutine());
        }

        /// <summary>
        /// The picks are built on the bonus start, before the transition in ends and opens the
        /// first pick.
        /// </summary>
        private IEnumerator StartTransitionInRoutine()
        {
            InvokeOnTransitionInStartEvent();
            InvokeOnBonusStartedEvent();
            PlaySoundTrack();

            yield return WaitForSecondsCustom.Get(DelayBeforePicks);

            InvokeOnTransitionInEndEvent();
            layout.ActivateSkipButton(true);
        }

        /// <summary>
        /// Called by the picks controller when the last prize pick is taken. A second call, or one
        /// after a skip, does nothing.
        /// </summary>
        public void EndBonus()
        {
            if (ending)
            {
                return;
            }

            ending = true;
            layout.ActivateSkipButton(false);
            StartCoroutine(EndBonusRoutine(false));
        }

        private void Skip(GenericButton btn)
        {
            btn.Disabled = true;
            if (ending)
            {
                return;
            }

            // The skip resolves the remaining picks, and the last prize pick then asks for
            // EndBonus, so the flag is set first and only the skip's own end routine runs.
            ending = true;
            OnSkipEvent?.Invoke();
            layout.Skip(prize);
            StartCoroutine(EndBonusRoutine(true));
        }

        private IEnumerator EndBonusRoutine(bool skipped)
        {
            OnBonusProgressEnded?.Invoke();
            yield return WaitForSecondsCustom.Get(DelayBeforeTransitionOut);

            Singleton<AbstractGameController>.Instance.TakeGameRecall(skipped ? "Skip" : "Strike It Rich");
            OnStartEndBonusRoutine?.Invoke();
            InvokeOnTransitionOutStartEvent();
            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
        }
    }
}
