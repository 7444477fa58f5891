/*
 * Bonus that does nothing on Setup and, when started, waits finishBonusDelaySeconds (2 by default)
 * in a coroutine before telling the game controller that the bonus has ended.
 */
using System.Collections;
using _Core._Scripts.Utility;
using UnityEngine;

namespace _Core._Scripts.Dummies
{
    public class DummyBonus : BonusBase
    {
        [SerializeField] private float finishBonusDelaySeconds = 2.0f;

        public override void Setup() { }

        public override void StartBonus(int prize)
        {
            base.StartBonus(prize);
            StartCoroutine(DelayEndBonus());
        }

        private IEnumerator DelayEndBonus()
        {
            yield return YieldInstructionUtility.RequestWaitForSeconds(finishBonusDelaySeconds);
            Singleton<AbstractGameController>.Instance.EndBonusReturn();
        }
    }
}
