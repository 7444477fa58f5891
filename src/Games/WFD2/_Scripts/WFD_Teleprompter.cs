/*
 * Drives a text teleprompter from grid state changes, wager changes and an idle timer. Start
 * subscribes to the grid and to the game controller, and registers a timed event that shows a
 * generic message after idleMessageDelay. Update pumps that timer every frame, and each message
 * shown resets it, so the idle message comes only after a quiet spell. Messages from events
 * replace the text at once. ShowSpecificMessage instead fades the old text out, swaps it and fades
 * the new one in.
 */
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts;
using _Core._Scripts.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Games.WFD2._Scripts
{
    public class WFD_Teleprompter : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text teleprompterText;
        
        [SerializeField]
        private WFD_TeleprompterConfigScriptableObject teleprompterConfig;
        
        [SerializeField] 
        private WFD_ModularGrid grid;
        
        [SerializeField]
        protected float fadeTime = 1.5f;

        [SerializeField] private float idleMessageDelay;
        
        /// <summary>
        /// Shared by Start, Update, OnGridEventChanged and ShowTeleprompterMessage; all of them
        /// address the one event by IdleGameMessageTag.
        /// </summary>
        private TimedEvents timedEvents = new TimedEvents();
        private readonly string IdleGameMessageTag = "IdleGameMessage";
        
        private void Start()
        {
            grid.EvtStateChanged += OnGridEventChanged;
            
            Singleton<AbstractGameController>.Instance.OnWagerChangeEvent += OnWagerChange;
            
            timedEvents.AddTimedEvent(IdleGameMessageTag, idleMessageDelay, OnGenericMessage, true);
        }
        
        private void OnDestroy()
        {
            grid.EvtStateChanged -= OnGridEventChanged;
            // Unlike the grid, the controller is reached through IfInstanceNotNull during
            // teardown.
            Singleton<AbstractGameController>.IfInstanceNotNull(obj => { Singleton<AbstractGameController>.Instance.OnWagerChangeEvent -= OnWagerChange; });
        }

        private void Update()
        {
            timedEvents.ProcessEvents();
        }
        
        private void OnGridEventChanged(GridState currentState, GridState lastState)
        {
            switch (currentState)
            {
                case GridState.None:
                    // An idle grid gets a generic message only outside bonus play and when the
                    // current data carries no win lines.
                    if (!grid.currentData.IsBonus && grid.currentData.winlinesData == null)
                    {
                        OnGenericMessage();
                    }
                    break;
                
                case GridState.Reveal:
                case GridState.Anticipation:
                    OnPlayMessage();
                    break;
                
                case GridState.Prize:
                    OnWinLineMessage();
                    break;
                
                // These states leave through return, skipping the timer reset below, so the idle
                // countdown keeps running through the win-line loop.
                case GridState.WinLineLoop:
                case GridState.WaitingWinLineLoopFinish:
                    return;
            }
            
            // States without a case here (Collect, WinLine, Substitution, Tumble and the others)
            // reach this reset too, leaving the text unchanged.
            timedEvents.ResetTimedEventTimerById(IdleGameMessageTag);
        }
        
        private void OnGenericMessage()
        {
            ShowTeleprompterMessage(teleprompterConfig.GetRandomGenericMessage());
        }
        
        private void OnPlayMessage()
        {
            ShowTeleprompterMessage(teleprompterConfig.GetRandomPlayMessage());
        }
        
        public void ShowSpecificMessage(string message)
        {
            // This cancels a fade still in progress so that two specific messages never drive the
            // alpha at once. It also stops any other coroutine running on this component.
            StopAllCoroutines();
            StartCoroutine(ShowSpecificMessageRoutine(message));
        }
        
        private IEnumerator ShowSpecificMessageRoutine(string message)
        {
            // Yielding the nested coroutine waits until the fade-out has finished before the text
            // is swapped.
            yield return StartCoroutine(TextFadeOut());
            teleprompterText.text = message;
            yield return StartCoroutine(TextFadeIn());
        }
        
        private IEnumerator TextFadeIn()
        {
            // The routine waits one frame before reading the starting alpha.
            yield return null;
            float finalColorTextValue = 1;
            float currentTextColorValue = teleprompterText.color.a;
            float currentTime = 0;
            while (currentTime < fadeTime)
            {
                // Both the lerp start and t change each frame: t is elapsed seconds, not a
                // fraction of fadeTime. For example, alpha 0.2 at t 0.5 becomes 0.6. Once t
                // reaches 1, Mathf.Lerp clamps it, so the alpha sits at the target for the rest of
                // fadeTime.
                currentTextColorValue = Mathf.Lerp(currentTextColorValue, finalColorTextValue, currentTime);
                teleprompterText.SetAlpha(currentTextColorValue);
                currentTime += Time.deltaTime;
                yield return YieldInstructionUtility.WaitForEndOfFrame;
            }
            
            // Setting the final alpha guarantees the exact end value, including when fadeTime is
            // zero or less and the loop never runs.
            teleprompterText.SetAlpha(finalColorTextValue);
        }
        
        /// <summary>
        /// Same fade-in as above, timed by the caller's duration instead of fadeTime.
        /// </summary>
        private IEnumerator TextFadeIn(float customFadeTime)
        {
            yield return null;
            float finalColorTextValue = 1;
            float currentTextColorValue = teleprompterText.color.a;
            float currentTime = 0;
            while (currentTime < customFadeTime)
            {
                currentTextColorValue = Mathf.Lerp(currentTextColorValue, finalColorTextValue, currentTime);
                teleprompterText.SetAlpha(currentTextColorValue);
                currentTime += Time.deltaTime;
                yield return YieldInstructionUtility.WaitForEndOfFrame;
            }
            
            teleprompterText.SetAlpha(finalColorTextValue);
        }
        
        /// <summary>
        /// This mirrors TextFadeIn toward alpha 0, with the same per-frame lerp and the same final
        /// snap.
        /// </summary>
        private IEnumerator TextFadeOut()
        {
            yield return null;
            float finalColorTextValue = 0;
            float currentTextColorValue = teleprompterText.color.a;
            float currentTime = 0;
            while (currentTime < fadeTime)
            {
                currentTextColorValue = Mathf.Lerp(currentTextColorValue, finalColorTextValue, currentTime);
                teleprompterText.SetAlpha(currentTextColorValue);
                currentTime += Time.deltaTime;
                yield return YieldInstructionUtility.WaitForEndOfFrame;
            }
            
            teleprompterText.SetAlpha(finalColorTextValue);
        }
        
        /// <summary>
        /// Same fade-out, timed by the caller's duration instead of fadeTime.
        /// </summary>
        private IEnumerator TextFadeOut(float customFadeTime)
        {
            yield return null;
            float finalColorTextValue = 0;
            float currentTextColorValue = teleprompterText.color.a;
            float currentTime = 0;
            while (currentTime < customFadeTime)
            {
                currentTextColorValue = Mathf.Lerp(currentTextColorValue, finalColorTextValue, currentTime);
                teleprompterText.SetAlpha(currentTextColorValue);
                currentTime += Time.deltaTime;
                yield return YieldInstructionUtility.WaitForEndOfFrame;
            }
            
            teleprompterText.SetAlpha(finalColorTextValue);
        }
        
        private void OnWinLineMessage()
        {
            // The chosen template gets the cash-formatted total prize as {0} and the win-line
            // count as {1}. winlinesData must be non-null here, or Length throws.
            string message = string.Format(teleprompterConfig.GetRandomWinLineMessage(), 
                grid.currentData.totalPrize.FormatCash(), grid.currentData.winlinesData.Length);
            ShowTeleprompterMessage(message);
        }
        
        private void OnWagerChange(int wager)
        {
            // Every wager change shows a fresh generic message at once, which also restarts the
            // idle countdown.
            OnGenericMessage();
        }
        
        private void ShowTeleprompterMessage(string message)
        {
            // The text is replaced without a fade and without stopping a fade that
            // ShowSpecificMessage may still be running.
            teleprompterText.text = message;
            timedEvents.ResetTimedEventTimerById(IdleGameMessageTag);
        }
    }
}
