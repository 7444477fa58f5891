/*
 * Mirrors live audio into an on-screen list: each sound effect spawned or despawned by the
 * SoundManager's SfxPoolManager gets a matching AudioListItemPoolManager entry, and the music
 * track gets one extra entry that is checked every frame. Start registers at once and again after
 * every load-screen fade, and removing each handler before adding it keeps one subscription per
 * event across repeats. Update polls the track only after RegisterEvents has found a SoundManager,
 * because the delegate stays null until then. The public methods pass settings refreshes and mute
 * flags to the singletons when they are present.
 */
using QuavoVia.Pool;
using System;
using UnityEngine;

public class AudioHackEditor : MonoBehaviour
{
    [SerializeField] AudioListItemPoolManager audioListItemPoolManager;

    /// <summary>
    /// Empty while no track entry is shown; otherwise it holds the clip name of the shown entry,
    /// compared each frame so that a new entry is made only when the clip changes.
    /// </summary>
    string playingTrackName = string.Empty;

    Action UpdateSoundTrackStateDelegate;

    AudioEditorListItem trackAudioListItem;

    public void Start()
    {
        SceneLoader.OnLoadScreenFadeEndEvent += RegisterEvents;
        RegisterEvents();
    }

    private void OnDestroy()
    {
        SceneLoader.OnLoadScreenFadeEndEvent -= RegisterEvents;
        UnregisterEvents();
    }

    void Update()
    {
        UpdateSoundTrackStateDelegate?.Invoke();
    }

    /// <summary>
    /// Example: clip "A" starts, so an entry for A is spawned; clip switches to "B" while playing,
    /// so A's entry is despawned and B's spawned; playback stops, so the entry is despawned and the
    /// name cleared. A null clip returns early, which leaves an existing entry as it is.
    /// </summary>
    void UpdateSoundTrackState()
    {
        SoundManager soundManager = Singleton<SoundManager>.Instance;
        if (soundManager == null || soundManager.TrackSource.clip == null)
            return;

        if (soundManager.TrackSource.isPlaying)
        {
            //already spawned
            if (playingTrackName == soundManager.TrackSource.clip.name)
                return;

            if (trackAudioListItem != null)
            {
                audioListItemPoolManager.DespawTrack(trackAudioListItem);
                trackAudioListItem = null;
            }

            //set new track
            playingTrackName = soundManager.TrackSource.clip.name;
            trackAudioListItem = audioListItemPoolManager.SpawTrack(playingTrackName);
        }
        else if (playingTrackName != string.Empty)
        {
            playingTrackName = string.Empty;
            audioListItemPoolManager.DespawTrack(trackAudioListItem);
            trackAudioListItem = null;
        }
    }

    void RegisterEvents()
    {
        if (Singleton<SoundManager>.Instance != null)
        {
            SoundManager soundManager = Singleton<SoundManager>.Instance;

            soundManager.SfxPoolManager.OnSpawned -= audioListItemPoolManager.SpawAudioPoolObjectUIListItem;
            soundManager.SfxPoolManager.OnSpawned += audioListItemPoolManager.SpawAudioPoolObjectUIListItem;

            soundManager.SfxPoolManager.OnDespawned -= audioListItemPoolManager.DespawAudioPoolObjectUIListItem;
            soundManager.SfxPoolManager.OnDespawned += audioListItemPoolManager.DespawAudioPoolObjectUIListItem;

            UpdateSoundTrackStateDelegate = UpdateSoundTrackState;

        }

        Singleton<AbstractGameController>.Instance.OnWillDestroy -= GameController_OnWillDestroy;
        Singleton<SoundManager>.IfInstanceNotNull(soundManager =>
        {
            soundManager.OnWillDestroy -= SoundManager_OnWillDestroy;
        });

        Singleton<AbstractGameController>.Instance.OnWillDestroy += GameController_OnWillDestroy;
        Singleton<SoundManager>.IfInstanceNotNull(soundManager =>
        {
            soundManager.OnWillDestroy += SoundManager_OnWillDestroy;
        });
    }

    /// <summary>
    /// Detaches from whichever singletons still exist, and nulling the delegate stops per-frame
    /// polling.
    /// </summary>
    void UnregisterEvents()
    {
        Singleton<SoundManager>.IfInstanceNotNull(soundManager =>
        {
            soundManager.SfxPoolManager.OnSpawned -= audioListItemPoolManager.SpawAudioPoolObjectUIListItem;
            soundManager.SfxPoolManager.OnDespawned -= audioListItemPoolManager.DespawAudioPoolObjectUIListItem;
            soundManager.OnWillDestroy -= SoundManager_OnWillDestroy;
        });

        Singleton<AbstractGameController>.IfInstanceNotNull(gameController =>
        {
            gameController.OnWillDestroy -= GameController_OnWillDestroy;
        });


        UpdateSoundTrackStateDelegate = null;
    }

    /// <summary>
    /// Only the SFX pool handlers are detached here; the will-destroy subscriptions and track
    /// polling remain until OnDestroy.
    /// </summary>
    private void GameController_OnWillDestroy(AbstractGameController gameController)
    {
        Singleton<SoundManager>.IfInstanceNotNull(soundManager =>
        {
            soundManager.SfxPoolManager.OnSpawned -= audioListItemPoolManager.SpawAudioPoolObjectUIListItem;
            soundManager.SfxPoolManager.OnDespawned -= audioListItemPoolManager.DespawAudioPoolObjectUIListItem;
        });
    }

    /// <summary>
    /// Clears every list entry at once, with no despawn delay.
    /// </summary>
    private void SoundManager_OnWillDestroy(SoundManager soundManager)
    {
        audioListItemPoolManager?.DespawnAllItems();
    }

    /// <summary>
    /// Refreshes both singletons' settings, skipping any that do not exist.
    /// </summary>
    public void UpdateAudioSettings()
    {
        Singleton<SoundManager>.Instance?.UpdateSettings();

        Singleton<AbstractGameController>.Instance?.GlobalDataSettings?.UpdateSettings();
    }

    public void ToggleSFXMute(bool mute)
    {
        Singleton<SoundManager>.IfInstanceNotNull(soundManager =>
        {
            soundManager.SfxMute = mute;
        });
    }

    public void ToggleMusicMute(bool mute)
    {
        Singleton<SoundManager>.IfInstanceNotNull(soundManager =>
        {
            soundManager.MusicMute = mute;
        });
    }
}
