/*
 * Plays a collect sequence over the slots of a MG_DiamondsForeverController. For each slot holding
 * a prize it shows a tinted Spine zap, waits for it to finish, runs the slot's own collect routine
 * toward collectFinalPosition, and then reports the prize through OnCollectPrize. Two text objects
 * are used in turn and switched after each collected slot, so consecutive prizes get different
 * texts. Start must run before Collect so the zap colors are parsed. Skip ends coroutines on this
 * behaviour and empties both texts.
 */
using System;
using System.Collections;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Games.RTR2._Scripts
{
        public class RTR_DiamondForeverCollectManager : MonoBehaviour
        {
            /// <summary>
            /// Raised once per collected slot, after that slot's collect routine finishes, with its
            /// currentPriceValue cast to int.
            /// </summary>
            public Action<int> OnCollectPrize;
            
            
            [SerializeField] private Transform collectFinalPosition;
            [SerializeField] private TextMeshProUGUI dynamicTextToAnimate;
            [SerializeField] private TextMeshProUGUI dynamicTextToAnimate2;
            [SerializeField] private Camera luckyLeaseCamera;
            [SerializeField] private GameObject zapCanvas;

            /// <summary>
            /// Zap tints filled in Start; until then they are Color.clear.
            /// </summary>
            Color motherLodeColor = Color.clear,
                ultraColor = Color.clear,
                minorColor = Color.clear,
                miniColor = Color.clear,
                megaColor = Color.clear,
                majorColor = Color.clear;

            [SerializeField] private SkeletonGraphic zapAnimations;
            int cachedSlotIdOrder = 0;
            /// <summary>
            /// Chooses which of the two dynamic texts the next collected slot uses; Collect sets it
            /// to true at the start and flips it after each prize.
            /// </summary>
            private bool useFirstDynamic = false;
            
    
            
            private void Start()
            {
               ColorUtility.TryParseHtmlString("#FFEC20", out motherLodeColor);
               ColorUtility.TryParseHtmlString("#FF4B66", out ultraColor);
               ColorUtility.TryParseHtmlString("#FF7BFF", out minorColor);
               ColorUtility.TryParseHtmlString("#B5F4FD", out miniColor);
               ColorUtility.TryParseHtmlString("#34B563", out megaColor);
               ColorUtility.TryParseHtmlString("#3C9EFB", out majorColor);
            }
    
            public IEnumerator Collect(MG_DiamondsForeverController grid)
            {
                zapCanvas.SetActive(true);
                useFirstDynamic = true;
                for (int slotId = 0; slotId < grid.Slots.Count; slotId++)
                {
                    // Visits slots in a transposed order, with 5 as the row length. Example: with
                    // Bounds.y = 3, slotId 0, 1 and 2 map to 0, 5 and 10, and slotId 3 maps to 1,
                    // so a grid stored five slots per row is walked down each column in turn.
                    cachedSlotIdOrder = (((slotId) / grid.Bounds.y) + ((slotId % grid.Bounds.y) * 5));
                    
                    // Slots with no prize are skipped with no sound, animation or event.
                    if (grid.Slots[cachedSlotIdOrder].currentPriceValue > 0)
                    {
                        ResetDynamicText();
                        Singleton<SoundManager>.Instance.PlaySingle(
                            "DFR2_win_collection");
                        ShowZapAnimations((cachedSlotIdOrder+1),grid.Slots[cachedSlotIdOrder].GetDiamondSymbolID());
                        // Waits on the track 0 entry that ShowZapAnimations just set, so the
                        // collect routine starts only after the zap has played.
                        yield return new WaitForSpineAnimationComplete(zapAnimations.AnimationState.GetCurrent(0));
                        
                        
                        yield return grid.Slots[cachedSlotIdOrder].CollectPrizeRoutine(collectFinalPosition.position,
                            useFirstDynamic ? dynamicTextToAnimate : dynamicTextToAnimate2, luckyLeaseCamera);
                        OnCollectPrize?.Invoke((int)grid.Slots[cachedSlotIdOrder].currentPriceValue);
                        useFirstDynamic = !useFirstDynamic;
                    }
                }
                // Reached only when the loop runs to the end.
                zapCanvas.SetActive(false);
    
    
    
            }
            /// <summary>
            /// Tints the zap by the slot's symbol id: p21 through p26 each have their own color,
            /// and any other id keeps the last color set. It then plays the "Zap_" animation
            /// numbered by id, which Collect passes as slot index plus one, so slot 5 plays
            /// "Zap_6".
            /// </summary>
            void ShowZapAnimations(int id, string symbolID)
            {
                if (symbolID == SymbolType.p21.ToString())
                {
                    zapAnimations.SetColor(miniColor);
                }
                else if (symbolID == SymbolType.p22.ToString())
                {
                    zapAnimations.SetColor(minorColor);
                }
                else if (symbolID == SymbolType.p23.ToString())
                {
                    zapAnimations.SetColor(majorColor);
                }
                else if (symbolID == SymbolType.p24.ToString())
                {
                    zapAnimations.SetColor(megaColor);
                }
                else if (symbolID == SymbolType.p25.ToString())
                {
                    zapAnimations.SetColor(ultraColor);
                }
                else if (symbolID == SymbolType.p26.ToString())
                {
                    zapAnimations.SetColor(motherLodeColor);
                }
                
                
                // Emptying and clearing track 0 and resetting the bones to the setup pose makes
                // each zap start from the setup pose, not from where the previous zap left the
                // skeleton.
                zapAnimations.AnimationState.SetEmptyAnimations(0);
                zapAnimations.Skeleton.SetBonesToSetupPose();
                zapAnimations.AnimationState.ClearTrack(0);
                zapAnimations.AnimationState.SetAnimation(0, "Zap_" + id, false);
            }

            /// <summary>
            /// Activates the text that useFirstDynamic selects and sets its scale to one, so the
            /// next collect routine receives a visible text at unit scale.
            /// </summary>
            void ResetDynamicText()
            {
                if (useFirstDynamic)
                {
                    dynamicTextToAnimate.gameObject.SetActive(true);
                    dynamicTextToAnimate.transform.localScale = Vector3.one;
                }
                else
                {
                    dynamicTextToAnimate2.gameObject.SetActive(true);
                    dynamicTextToAnimate2.transform.localScale = Vector3.one;
                }
            }

            /// <summary>
            /// StopAllCoroutines stops only coroutines started on this MonoBehaviour, so it ends
            /// Collect only if Collect was started here; both texts are then emptied.
            /// </summary>
            public void Skip()
            {
                StopAllCoroutines();
                dynamicTextToAnimate.text = String.Empty;
                dynamicTextToAnimate2.text = String.Empty;
            }
        }
}
