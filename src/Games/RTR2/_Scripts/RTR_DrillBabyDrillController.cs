using System;
using System.Collections;
using _Core._Scripts.Utility;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    /// <summary>
    /// The Drill Baby Drill bonus (second entry of the game's bonus list). The drill state
    /// controller sets its objects up on the bonus start, drills on EvtStartDrilling and hands back
    /// through OnDrillingFinished, which a skip also reaches.
    /// </summary>
    public class RTR_DrillBabyDrillController : BonusBase
    {
        private const float DelayBeforeDrilling = 1f;
        private const float DelayBeforeTransitionOut = 2f;

        public GenericButton skipBtn;

        public event Action EvtStartDrilling;
        public event Action OnSkipEvent;

        private bool finished;

        protected void Awake()
        {
            skipBtn.onClickEvent += Skip;
        }

        public override void Setup()
        {
            finished = false;
            skipBtn.Disabled = true;
        }

        public override void StartBonus(int prize)
        {
            base.StartBonus(prize);
            StartCoroutine(StartTransitionInRoutine());
        }

        private IEnumerator StartTransitionInRoutine()
        {
            InvokeOnTransitionInStartEvent();
            // The drill objects share out this bonus's prize, which StartBonus has just set.
            InvokeOnBonusStartedEvent();
            PlaySoundTrack();

            yield return WaitForSecondsCustom.Get(DelayBeforeDrilling);

            InvokeOnTransitionInEndEvent();
            skipBtn.Disabled = false;
            EvtStartDrilling?.Invoke();
        }

        private void Skip(GenericButton btn)
        {
            btn.Disabled = true;
            if (finished)
            {
                return;
            }

            OnSkipEvent?.Invoke();
        }

        /// <summary>
        /// Called by the drill state controller when the drilling ends, breaks or is skipped. Only
        /// the first call ends the bonus.
        /// </summary>
        public void OnDrillingFinished()
        {
            if (finished)
            {
                return;
            }

            finished = true;
            skipBtn.Disabled = true;
            StartCoroutine(EndBonusRoutine());
        }

        private IEnumerator EndBonusRoutine()
        {
            yield return WaitForSecondsCustom.Get(DelayBeforeTransitionOut);

            Singleton<AbstractGameController>.Instance.TakeGameRecall("Drill Baby Drill");
            InvokeOnTransitionOutStartEvent();
            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
        }
    }
}
