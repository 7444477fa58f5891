/*
 * Drives the growing-win audio from DFR2_GrowingWin's events. A roll-up loop is played as a
 * timeline when the roll-up starts, and it is stopped with an end clip when the roll-up finishes.
 * Each state change stops the state loop and the coin loop. StartStateLoop and PlayAudio are
 * public entry points that no event here calls; StartStateLoop swaps the music track for the
 * current tier's loop.
 */
using _Core._Scripts.Entities;
using QuavoVia.Pool;
using UnityEngine;

namespace Games.RTR2._Scripts
{
public class RTR_GrowingWinAudio : MonoBehaviour
{
    [SerializeField]
    DFR2_GrowingWin growingWin;

    [Header("rollup")]
    [SerializeField]
    CustomAudioClip rollupLoopAudioClip;
    [SerializeField]
    CustomAudioClip rollupEndedAudioClip;
    
    AudioPoolObject rollUpAudioPoolObject;
    AudioPoolObject coinLoopAudioPoolObject;
    AudioPoolObject currentLoopAudioPoolObject;
    AudioPoolObject currentIntroPoolObject;
    float initialTrackVolume = 1f;

    void Start()
    {
        growingWin.EvtStateChanged += OnGrowingWinStateChanged;
        growingWin.EvtRollUpStarted += StartRollUpLoop;
        growingWin.EvtRollUpFinished += StopRollUpLoop;
        initialTrackVolume = Singleton<SoundManager>.Instance.TrackVolume;
    }

    void OnDestroy()
    {
        growingWin.EvtStateChanged -= OnGrowingWinStateChanged;
        growingWin.EvtRollUpStarted -= StartRollUpLoop;
        growingWin.EvtRollUpFinished -= StopRollUpLoop;
    }

    /// <summary>
    /// Stops the current track first. BigWin plays big, SuperWin plays super, MegaWin plays mega.
    /// </summary>
    public void StartStateLoop()
    {
        Singleton<SoundManager>.Instance.StopTrack();
        // Any state other than the three tiers leaves the track stopped with no loop playing.
        switch (growingWin.CurrentState)
        {
            case GrowingWinStateKind.BigWin:
                Singleton<SoundManager>.Instance.PlayTrack("DFR2_big_win_loop", 0f);
                break;
            
            case GrowingWinStateKind.SuperWin:
                Singleton<SoundManager>.Instance.PlayTrack("DFR2_super_win_loop", 0f);
                break;
            
            case GrowingWinStateKind.MegaWin:
                Singleton<SoundManager>.Instance.PlayTrack("DFR2_mega_win_loop", 0f);
                break;
        }
    }
    
    private void OnGrowingWinStateChanged(GrowingWinStateKind state)
    {
        StopStateLoop();
        StopCoinLoop();
    }
    
    public void StopStateLoop()
    {
        // Does nothing when no state loop is held. Once stopped, the reference is cleared so a
        // second call does nothing.
        if (currentLoopAudioPoolObject)
        {
            Singleton<SoundManager>.Instance.StopSource(currentLoopAudioPoolObject);
            Singleton<SoundManager>.Instance.StopSourceDelayedRoutine(currentLoopAudioPoolObject, 0f, false, 0.15f);
            currentLoopAudioPoolObject = null;
        }
    }
    
    public void StopCoinLoop()
    {
        Singleton<SoundManager>.Instance.StopSource(coinLoopAudioPoolObject);
        coinLoopAudioPoolObject = null;
    }

    void StartRollUpLoop()
    {
        // The returned pool object is kept so StopRollUpLoop can stop this exact source.
        rollUpAudioPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(rollupLoopAudioClip, EAudioType.SFX);
    }

    void StopRollUpLoop()
    {
        Singleton<SoundManager>.Instance.StopSource(rollUpAudioPoolObject);
        rollUpAudioPoolObject = null;
        // The end clip plays after the loop source has been stopped and its reference cleared.
        rollupEndedAudioClip.Play();
    }

    public void PlayAudio(string audioClipName)
    {
        Singleton<SoundManager>.Instance.PlaySingle(audioClipName);
    }

    void StopIntro()
    {
        Singleton<SoundManager>.Instance.StopSource(currentIntroPoolObject);
    }

}
}
