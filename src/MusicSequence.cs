/*
 * Plays a list of clips one after another on the SoundManager's track, starting at ExecuteSequence
 * and moving forward either through AdvanceSequence calls or, each frame in Update, once the track
 * source stops playing. currentIndex and isExecuting are the shared state: playback reads the list
 * at currentIndex, and only a running sequence advances. Running past the end or stopping plays
 * the optional stop clip, or stops the track when none is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class MusicSequence : MonoBehaviour
{
    [System.Serializable]
    private class AudioSerializedData
    {
        public CustomAudioClip customAudioClip;
        /// <summary>
        /// When false, Update never moves past this entry, so only AdvanceSequence, JumpToLast or
        /// StopSequence change the clip.
        /// </summary>
        public bool autoAdvanceOnFinish = true;
    }

    [SerializeField] List<AudioSerializedData> sequenceAudioList = new List<AudioSerializedData>();
    [SerializeField] AudioSerializedData onStopSequenceAudio;

    int currentIndex;
    bool isExecuting = false;

    public void ExecuteSequence()
    {
        if (sequenceAudioList.Count == 0)
            return;

        isExecuting = true;
        currentIndex = 0;
        PlayCurrentAudioClip();
    }

    private void PlayCurrentAudioClip()
    {
        var current = sequenceAudioList[currentIndex];
        CustomAudioClip audio = current.customAudioClip;
        Singleton<SoundManager>.Instance.PlayTrack(audio, 0f);
    }

    public void AdvanceSequence()
    {
        if (!isExecuting)
            return;

        currentIndex++;

        // With three entries, advancing from index 2 makes currentIndex 3, which ends the sequence
        // instead of reading past the list.
        if (currentIndex >= sequenceAudioList.Count)
        {
            StopSequence();
            return;
        }

        PlayCurrentAudioClip();
    }

    public void JumpToLast()
    {
        if (sequenceAudioList.Count == 0)
            return;

        // isExecuting is left as it is, so Update only auto-advances from here if a sequence was
        // already running.
        currentIndex = sequenceAudioList.Count - 1;
        PlayCurrentAudioClip();
    }

    public void StopSequence()
    {
        isExecuting = false;
        currentIndex = 0;
        if(onStopSequenceAudio != null && onStopSequenceAudio.customAudioClip != null)
            Singleton<SoundManager>.Instance.PlayTrack(onStopSequenceAudio.customAudioClip, 0f);
        else
            Singleton<SoundManager>.Instance.StopTrack();
    }

    void Update()
    {
        if (!isExecuting)
            return;

        // If autoAdvanceOnFinish == false, NEVER auto-advance even if looping is false
        if (sequenceAudioList[currentIndex].customAudioClip.Loop ||
            !sequenceAudioList[currentIndex].autoAdvanceOnFinish)
        {
            // Do nothing: user must manually advance or stop
            return;
        }
        AudioSource audioSource = Singleton<SoundManager>.Instance.TrackSource;
        if (!audioSource.isPlaying)
        {
            AdvanceSequence();
        }
    }
}
