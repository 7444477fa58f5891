/*
 * Holds the audio clips for big, super and mega win loops, their coin loops and the roll-up,
 * together with the pooled sources currently playing. StartStateLoop stops the sound manager's
 * current track. OnGrowingWinStateChanged stops both the state loop and the coin loop.
 * PlayCoinLoopForState stops the coin loop. Roll-up start keeps its pooled source so the matching
 * stop can end that exact source before playing the end clip.
 */
using DG.Tweening;
using QuavoVia.Pool;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using _Core._Scripts;
using _Core._Scripts.Entities;
using _Core._Scripts.Utility;

namespace Games.WFD2._Scripts
{
    public class WFD_GrowingWinAudio : MonoBehaviour
    {
        [SerializeField] private WFD_GrowingWin growingWin;

        [Header("Audio")] 
        [SerializeField] private CustomAudioClip bigWinLoopAudioClip;
        [SerializeField] private CustomAudioClip superWinLoopAudioClip;
        [SerializeField] private CustomAudioClip megaWinLoopAudioClip;
        
        [Header("Coins Loop")] 
        [SerializeField] private CustomAudioClip bigWinCoinLoopAudioClip;
        [SerializeField] private CustomAudioClip superWinCoinLoopAudioClip;
        [SerializeField] private CustomAudioClip megaWinCoinLoopAudioClip;

        [Header("rollup")] 
        [SerializeField] private CustomAudioClip rollupLoopAudioClip;
        [SerializeField] private CustomAudioClip rollupEndedAudioClip;
        
        private AudioPoolObject rollUpAudioPoolObject;
        private AudioPoolObject coinLoopAudioPoolObject;
        /// <summary>
        /// Cleared after stopping, so a repeated StopStateLoop call finds nothing to stop.
        /// </summary>
        private AudioPoolObject currentLoopAudioPoolObject;

        private void Start()
        {
        }
        
        private void OnDestroy()
        {
        }
        
        public void StartStateLoop()
        {
            Singleton<SoundManager>.Instance.StopTrack();
        }
        
        private void OnGrowingWinStateChanged(GrowingWinStateKind state)
        {
            // Both loops are stopped on every state change, whatever the new state is.
            StopStateLoop();
            StopCoinLoop();
        }
        
        public void StopStateLoop()
        {
            // The Unity object truth test is false for null and for destroyed objects, so only a
            // live source is stopped.
            if (currentLoopAudioPoolObject)
            {
                Singleton<SoundManager>.Instance.StopSource(currentLoopAudioPoolObject);
                currentLoopAudioPoolObject = null;
            }
        }

        public void PlayCoinLoopForState()
        {
            StopCoinLoop();
        }
        
        public void StopCoinLoop()
        {
            // Unlike StopStateLoop, this passes the field to StopSource without checking it first,
            // even when no coin loop was started.
            Singleton<SoundManager>.Instance.StopSource(coinLoopAudioPoolObject);
            coinLoopAudioPoolObject = null;
        }

        private void StartRollUpLoop()
        {
            // The returned source is kept so that StopRollUpLoop stops this instance and not some
            // other playing clip.
            rollUpAudioPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(rollupLoopAudioClip, EAudioType.SFX);
        }
        
        private void StopRollUpLoop()
        {
            Singleton<SoundManager>.Instance.StopSource(rollUpAudioPoolObject);
            rollUpAudioPoolObject = null;
            
            // The end clip plays only after the loop source has been released.
            rollupEndedAudioClip.Play();
        }
    }
}
