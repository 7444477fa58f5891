/*
 * Animates one Lucky Lease reel column of nine slots. Start fills the reel strip with random
 * symbol values, paints each slot with the matching sprite and records the resting positions; the
 * container calls Start again on every spin reset. StartReelSpin runs StartSpin, which plays a
 * short wind-up bounce shaped by the chosen easing and then scrolls at constant speed, wrapping
 * slots from bottom to top, until ReelSpinTime minus the bounce time has passed. StopTheWheel or
 * Skip then runs SetFinalValuesAndPositions, which snaps the slots back, slides them down at
 * slow-down speed, places the landing slots and reports the stop. startFlag is the shared spinning
 * flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.RTR2._Scripts
{

    public class LuckyLeaseReel : MonoBehaviour
    {
        [SerializeField] float bounceTime = 0.2f;
        /// <summary>
        /// Needs nine entries, because Start and the slide loop index 0 to 8 directly and the stop
        /// check watches element 5.
        /// </summary>
        [SerializeField] List<RTR_LuckyLeaseGridSlot> ListOfReelSlot;
        /// <summary>
        /// Indexed by row in UpdateSpawnPoint and by landPos index in SetLandPosition, so it needs
        /// at least as many entries as either of those uses.
        /// </summary>
        [SerializeField] List<RTR_LuckyLeaseGridSlot> ListOfLandingReelSlots;
        /// <summary>
        /// Slots whose sprites ToggleSprite shows during a spin and hides once the reel has landed.
        /// </summary>
        [SerializeField] List<RTR_LuckyLeaseGridSlot> ListOfUnLandingReelSlots;
        [SerializeField] Sprite defaultSprite;
        /// <summary>
        /// Local y value for each landing slot, applied by SetLandPosition with x and z set to
        /// zero.
        /// </summary>
        [SerializeField] List<float> landPos;

        /// <summary>
        /// Scroll speed in units per second. It is replaced by ReelMovingSpeed when a spin starts
        /// and by ReelSlowDownSpeed when the reel stops.
        /// </summary>
        float currentSpeed = 15f;

        public ReelData currentReelData;
        public IndiviualReel indiviualReelData;

        List<bool> myStop = new List<bool>();
        /// <summary>
        /// Advances each time a slot wraps and returns to 0 when it reaches the strip length.
        /// </summary>
        int counter = 0;

        [SerializeField] float luckyLeaseBagRevealDelay = 0.5f;
        
        /// <summary>
        /// Set by StartSpin and cleared when landing finishes or by Skip. isReelSpinning returns
        /// it, and both movement loops exit as soon as it is false.
        /// </summary>
        bool startFlag = false;
        /// <summary>
        /// Resting positions captured in Start. SetFinalPositions snaps the slots back to these
        /// before the slow-down slide.
        /// </summary>
        List<Vector3> transPos;
        /// <summary>
        /// Positions captured at the start of each spin, used as the base for the bounce offset.
        /// </summary>
        List<Vector3> targetPos;
        List<Vector3> targetScale;
        Coroutine refStartSpin = null;
        /// <summary>
        /// Default curve, which SetEasing overwrites with the container's BounceEasing cast to int.
        /// </summary>
        int myEasing = (int)BounceEasing.EaseInBack;
        /// <summary>
        /// Extra pause between the bounce and the scroll.
        /// </summary>
        float startTime = 0;
        public LuckyLeaseReelContainer luckyLeaseReelContainer;
        /// <summary>
        /// Public so the container can rerun it on each spin reset. BackToParent runs first so that
        /// slot sprites are re-parented before the reel is repainted.
        /// </summary>
        public void Start()
        {
            BackToParent();
            transPos = new List<Vector3>();
            targetPos = new List<Vector3>();
            targetScale = new List<Vector3>();
            transPos.Clear();
            targetPos.Clear();
            targetScale.Clear();

            myStop.Clear();
            // Each strip entry becomes a random value in [0, Length), so the symbol values range
            // over the strip length and not over the number of symbols.
            for (int i = 0; i < indiviualReelData.ReelArray.Length; i++)
            {
                indiviualReelData.ReelArray[i] = Random.Range(0, indiviualReelData.ReelArray.Length);
            }
            // Slot i shows the strip entry three positions back, with wrap-around. With Length 12,
            // slot 0 shows entry 9 and slot 3 shows entry 0. With Length 5, slot 0 shows entry 2
            // and slots 5 to 8 repeat the last entry.
            for (int i = 0; i < 9; i++)
            {
                myStop.Add(false);
                int ind = i - 3;
                if (ind < 0)
                {
                    ind = indiviualReelData.ReelArray.Length + ind;
                }
                ind = ind % indiviualReelData.ReelArray.Length;
                int SymVal = 0;
                if (indiviualReelData.ReelArray.Length == 0)
                {
                    SymVal = 0;
                }
                else if (indiviualReelData.ReelArray.Length >= 9)
                {
                    SymVal = indiviualReelData.ReelArray[ind];
                }
                else if (indiviualReelData.ReelArray.Length != 0 && indiviualReelData.ReelArray.Length < 9)
                {
                    if (i >= indiviualReelData.ReelArray.Length)
                    {
                        SymVal = indiviualReelData.ReelArray[indiviualReelData.ReelArray.Length - 1];
                    }
                    else
                    {
                        SymVal = indiviualReelData.ReelArray[ind];
                    }
                }
                else
                {
                    SymVal = 0;
                }
                
                Sprite currentSprite = GetCurrentSymbolSprite(SymVal);
                ListOfReelSlot[i].RandomSprite(currentSprite);
                // The same position is stored both as the snap-back point and as the bounce base.
                transPos.Add(ListOfReelSlot[i].transform.localPosition);
                targetPos.Add(ListOfReelSlot[i].transform.localPosition);
                targetScale.Add(ListOfReelSlot[i].transform.localScale);
            }
           
        }

        /// <summary>
        /// Maps the easing int to a curve; any value not listed falls back to EaseInBack.
        /// </summary>
        private float EvaluateBounce(float t)
        {
            switch (myEasing)
            {
                case (int)BounceEasing.EaseInBack:
                    {
                        return EaseInBack(t);
                    }
                case (int)BounceEasing.EaseInBounce:
                    {
                        return EaseInBounce(t);
                    }
                case (int)BounceEasing.EaseInOutBack:
                    {
                        return EaseInOutBack(t);
                    }
                case (int)BounceEasing.EaseOutBack:
                    {
                        return EaseOutBack(t);
                    }
                default:
                    {
                        return EaseInBack(t);
                    }
            }
        }
        /// <summary>
        /// Goes from 0 at t=0 to 1 at t=1 but dips below zero first, about -0.088 at t=0.5, so
        /// slots sink slightly before rising.
        /// </summary>
        private float EaseInBack(float t)
        {
            const float c1 = 1.70158f;
            const float c3 = c1 + 1f;

            return c3 * t * t * t - c1 * t * t;
        }
        /// <summary>
        /// Overshoots below 0 early and above 1 late, and passes exactly 0.5 at t=0.5.
        /// </summary>
        private float EaseInOutBack(float t)
        {
            const float c1 = 1.70158f;
            const float c2 = c1 * 1.525f;

            return t < 0.5
            ? (Mathf.Pow(2 * t, 2) * ((c2 + 1) * 2 * t - c2)) / 2
            : (Mathf.Pow(2 * t - 2, 2) * ((c2 + 1) * (t * 2 - 2) + c2) + 2) / 2;
        }
        /// <summary>
        /// Starts at 0, since 1 - 2.70158 + 1.70158 = 0, rises past 1 and settles back to 1 at t=1.
        /// </summary>
        private float EaseOutBack(float t)
        {
            const float c1 = 1.70158f;
            const float c3 = c1 + 1f;

            return 1 + c3 * Mathf.Pow(t - 1f, 3) + c1 * Mathf.Pow(t - 1f, 2);
        }
        /// <summary>
        /// Mirror image of EaseOutBounce: 1 - f(1 - t).
        /// </summary>
        private float EaseInBounce(float t)
        {
            return 1 - EaseOutBounce(1 - t);
        }
        /// <summary>
        /// Four parabolic arcs split at t = 1/2.75, 2/2.75 and 2.5/2.75, with rest heights 0.75,
        /// 0.9375 and 0.984375; the last arc reaches exactly 1 at t=1.
        /// </summary>
        private float EaseOutBounce(float t)
        {
            const float n1 = 7.5625f;
            const float d1 = 2.75f;

            if (t < 1 / d1)
            {
                return n1 * t * t;
            }
            else if (t < 2 / d1)
            {
                return n1 * (t -= 1.5f / d1) * t + 0.75f;
            }
            else if (t < 2.5 / d1)
            {
                return n1 * (t -= 2.25f / d1) * t + 0.9375f;
            }
            else
            {
                return n1 * (t -= 2.625f / d1) * t + 0.984375f;
            }
        }

        /// <summary>
        /// Waits 0.3 s before the first frame reads myEasing, so a SetEasing call made right after
        /// StartReelSpin still takes effect.
        /// </summary>
        IEnumerator StartSpin()
        {
            yield return new WaitForSeconds(0.3f);
            ToggleSprite(true);
            currentReelData.DefaultStopSpeed = 1f;
            startFlag = true;
            currentSpeed = currentReelData.ReelMovingSpeed;
            float bounceHeight = 0.2f;
            float waitTime = 0;
            bounceTime = 0.2f;
            targetPos.Clear();
            for (int i = 0; i < ListOfReelSlot.Count; i++)
            {
                targetPos.Add(ListOfReelSlot[i].transform.localPosition);
            }
            // Each slot's y is its base plus 0.2 times the curve of progress. Because waitTime
            // grows after the yield, the last frame can evaluate progress slightly above 1.
            while (waitTime <= bounceTime)
            {
                for (int i = 0; i < ListOfReelSlot.Count; i++)
                {
                    float _yP = targetPos[i].y + bounceHeight * EvaluateBounce(waitTime / bounceTime);
                    Vector2 _newPos = new Vector2(ListOfReelSlot[i].transform.localPosition.x, _yP);
                    ListOfReelSlot[i].transform.localPosition = _newPos;
                }
                yield return new WaitForEndOfFrame();
                waitTime += Time.deltaTime;
            }
            float spentTime = 0;
            float finalTime = 0;

            yield return new WaitForSeconds(startTime);
            // The scroll lasts ReelSpinTime minus the bounce time; for example, a 2.0 s spin gives
            // 1.8 s of scrolling.
            finalTime = indiviualReelData.ReelSpinTime - bounceTime;

            while (spentTime <= finalTime && startFlag)
            {
                for (int i = 0; i < ListOfReelSlot.Count; i++)
                {
                    ListOfReelSlot[i].transform.Translate(currentSpeed * Time.deltaTime * Vector3.down);
                    // A slot below -1.3 jumps to 1.50 plus its overshoot, keeping the spacing
                    // between slots; for example, y = -1.35 goes to 1.45. x is forced to 0.03.
                    if (ListOfReelSlot[i].transform.localPosition.y < -1.3f)
                    {
                        float extraVal = ListOfReelSlot[i].transform.localPosition.y + 1.3f;
                        float yVal = 1.50f + extraVal;
                        counter++;
                        if (counter == indiviualReelData.ReelArray.Length)
                        {
                            counter = 0;
                        }

 

                        ListOfReelSlot[i].transform.localPosition = new Vector2(0.03f, yVal);
                    }
                }
                // Elapsed time is scaled by DefaultStopSpeed, which is set to 1 at spin start; a
                // larger value would end the scroll sooner.
                spentTime += Time.deltaTime * currentReelData.DefaultStopSpeed;
                yield return new WaitForEndOfFrame();
            }
            // When the time runs out the reel stops itself, and StopTheWheel starts landing only
            // while startFlag is set.
            StopTheWheel();
        }

        public void StopTheWheel()
        {
            if (startFlag)
            {
                StartCoroutine(SetFinalValuesAndPositions());
            }
        }

        public void SetEasing(int easing)
        {
            myEasing = easing;
        }

        /// <summary>
        /// Snaps back to the Start positions and slides all nine slots until slot 5 drops below
        /// -1.3 or startFlag clears. It then places the landing slots, reports SetStopReel and
        /// clears startFlag. After Skip the flag is already false, so the reel lands at once.
        /// </summary>
        IEnumerator SetFinalValuesAndPositions()
        {
            SetFinalPositions();
            currentSpeed = currentReelData.ReelSlowDownSpeed;
            while (ListOfReelSlot[5].transform.localPosition.y > -1.3f && startFlag)
            {
                for (int i = 0; i < 9; i++)
                {
                    ListOfReelSlot[i].transform.Translate(currentSpeed * Time.deltaTime * Vector3.down);
                }
                yield return new WaitForEndOfFrame();
            }
            SetLandPosition();
            LuckyLeaseStateManagement.Instance.SetStopReel();
            startFlag = false;
        }

        public void SetLandPosition()
        {
            for (int i = 0; i < landPos.Count; i++)
            {
                ListOfLandingReelSlots[i].transform.localPosition = new Vector3(0, landPos[i], 0);
            }
            ToggleSprite(false);
        }

        private void SetFinalPositions()
        {
            for (int i = 0; i < ListOfReelSlot.Count; i++)
            {
                ListOfReelSlot[i].transform.localPosition = transPos[i];
            }
        }

        /// <summary>
        /// The handle is kept so that Skip can stop this coroutine.
        /// </summary>
        public void StartReelSpin()
        {
            refStartSpin = StartCoroutine(StartSpin());
        }

        public bool isReelSpinning()
        {
            return startFlag;
        }


        /// <summary>
        /// Casts the int to SlotSymbols; a null sprite falls back to defaultSprite.
        /// </summary>
        private Sprite GetCurrentSymbolSprite(int symbolIndex)
        {
            Sprite sprite = currentReelData.GetNonBonusSprite((SlotSymbols)symbolIndex);
      

            if (sprite != null)
                return sprite;
            return defaultSprite;
        }


        private void ToggleSprite(bool status)
        {
            for(int i = 0; i < ListOfUnLandingReelSlots.Count; ++i)
                ListOfUnLandingReelSlots[i].ToggleTheSprite(status);
        }



        public void BackToParent()
        {
            for (int i = 0; i < ListOfReelSlot.Count; ++i)
            {
                ListOfReelSlot[i].AddSpriteBackTheParent();
            }
        }

        /// <summary>
        /// The container passes the row number as slotIndex.
        /// </summary>
        public void UpdateSpawnPoint(int slotIndex, Transform point){
            ListOfLandingReelSlots[slotIndex].SetSpawnPoint(point);
        }

        private void UpdateTheSpawnPoint()
        {
            for(int i=0; i<ListOfReelSlot.Count; ++i)
            {
                ListOfReelSlot[i].UpdateSpawnPoint();
            }
        }


        /// <summary>
        /// Stops StartSpin and clears startFlag before landing, so the slide is skipped and the
        /// reel snaps straight to landPos. SetStopReel is still reported, even if the reel was not
        /// spinning.
        /// </summary>
        internal void Skip()
        {
            if (refStartSpin != null)
            {
                StopCoroutine(refStartSpin);
                refStartSpin = null;
            }
            startFlag = false;
            StartCoroutine(SetFinalValuesAndPositions());
        }
    }
}
