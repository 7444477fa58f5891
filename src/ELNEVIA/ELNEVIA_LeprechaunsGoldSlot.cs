/*
 * A single coin slot. ShowCoin picks intro and loop Spine animations from an animation-name prefix
 * and sets the prize label. CollectPrizeRoutine hides the coin and flies an image toward a
 * destination while it shrinks, showing the CurrentPrize that ShowCoin stored.
 */
using _Core._Scripts.Utility;
using DG.Tweening;
using Ease = DG.Tweening.Ease;
using QuavoVia.Easing;
using Spine.Unity;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ELNEVIA 
{
    public class ELNEVIA_LeprechaunsGoldSlot : MonoBehaviour
    {
        /// <summary>
        /// True after ShowCoin with the finnegan_ or Multiplier_ prefix, false for any other name.
        /// </summary>
        public bool IsPooper  { get; private set; }

        public SkeletonAnimation coinAnim;
        public TextMeshPro prizeText;
        public int CurrentPrize;
        [SerializeField] protected TextMeshProUGUI dynamicTextToAnimate;
        [SerializeField] public Image coinImg;
        const float collectScaleDuration = 0.49f;


        /// <summary>
        /// Most names are prefixes: for a name such as "coin_" with prize 500, it plays coin_intro,
        /// then loops coin_loop and shows the prize as cash. Multipler uses fixed Coin_win
        /// animations and Multiplier_ settles on its Static animation; both show X plus the prize.
        /// Names containing grand, major, minor or mini in any case show no text.
        /// </summary>
        public void ShowCoin(string animName, int prize = 0)
        {
            void PlayCoinAnimation()
            {
                if (animName == "Multipler")
                {
                    coinAnim.AnimationState.SetAnimation(0, "Coin_win_intro", false);
                    coinAnim.AnimationState.AddAnimation(0, "Coin_win_loop", true, 0);
                    prizeText.text = $"X{prize}";
                }
                else if (animName == "Multiplier_")
                {
                    coinAnim.AnimationState.SetAnimation(0, animName + "intro", false);
                    coinAnim.AnimationState.AddAnimation(0, animName + "Static", true, 0);
                    prizeText.text = $"X{prize}";
                }
                else if (animName == "finnegan_")
                {
                    coinAnim.AnimationState.SetAnimation(0, animName + "intro", false);
                    coinAnim.AnimationState.AddAnimation(0, animName + "loop", true, 0);
                    prizeText.text = prize > 0 ? $"X{prize}" : "";
                }
                else
                {
                    coinAnim.AnimationState.SetAnimation(0, animName + "intro", false);
                    coinAnim.AnimationState.AddAnimation(0, animName + "loop", true, 0);
                    var animNameLow = animName.ToLower();
                    if (animNameLow.Contains("grand") || animNameLow.Contains("major") || animNameLow.Contains("minor") || animNameLow.Contains("mini")) {
                        prizeText.text = "";
                    }
                    else {
                        prizeText.text = prize > 0 ? PulltabsUtility.FormatCash(prize, false) : "";
                    }
                }
            }

            // A negative prize or empty name keeps the previously stored prize, while the
            // animation still plays.
            if (prize >= 0 && animName != "")
            {
                this.CurrentPrize = prize;
            }
            coinAnim.gameObject.SetActive(true);

            IsPooper = (animName == "finnegan_" || animName == "Multiplier_");

            PlayCoinAnimation();
        }
        internal void SetPrizeValue(int currentPrize)
        {

        }

        /// <summary>
        /// Movement runs as its own 0.5-second coroutine while this routine waits on the
        /// 0.49-second scale tween, then collapses and hides the image.
        /// </summary>
        public IEnumerator CollectPrizeRoutine(Vector3 destination)
        {
            coinAnim.gameObject.SetActive(false);
            prizeText.text = "";
            dynamicTextToAnimate.text = PulltabsUtility.FormatCash(CurrentPrize, false);
            // The image starts at the label's world position.
            var startPos = coinImg.transform.position = prizeText.transform.position;
            // Ensure both start and destination positions are on the same z-axis
            startPos = new Vector3(startPos.x, startPos.y, 0);
            destination = new Vector3(destination.x, destination.y, 0);


            coinImg.transform.localScale = Vector3.one;
            coinImg.gameObject.SetActive(true);
            StartCoroutine(CoroutineUtility.EaseRoutine(0.5f, EaseStyle.Linear, (t, v) => {
                coinImg.transform.position = Vector3.Lerp(startPos, destination, v);
            }));
            yield return coinImg.transform.DOScale(0.5f, collectScaleDuration).SetEase(Ease.Linear).WaitForCompletion();
            coinImg.transform.localScale = Vector3.zero;
            coinImg.gameObject.SetActive(false);
            yield return new WaitForEndOfFrame();
        }
    }
}
