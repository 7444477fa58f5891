/*
 * Keeps linear volume and mute state for the master, SFX and music channels and writes each change
 * into exposed AudioMixer parameters as decibels. Initialize must run first: it loads the mixer
 * from Resources when none is assigned and looks up the SFX and Music groups, whose mixers the SFX
 * and music updates write to. Each setter stores its value and calls the matching update, which
 * writes -80 dB while muted and the converted volume otherwise.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Works with AudioMixer - provides properties for changing parameters in script.
/// </summary>
[Serializable]
public class AudioMixerController
{
    [SerializeField] private AudioMixer mainAudioMixer;
    public AudioMixerGroup SfxGroup { get; private set; }
    public AudioMixerGroup MusicGroup { get; private set; }

    private float masterLinearVolume = 1.0f;
    private float sfxLinearVolume = 1.0f;
    private float musicGroupLinearVolume = 1.0f;

    private const float muteValue = -80.0f;

    private bool sfxMute;
    private bool musicMute;
    private bool masterMute;

    public float MasterGroupLinearVolume
    {
        get => masterLinearVolume;
        set
        {
            // Only master is clamped when stored; SFX and music keep the raw value and are clamped
            // only during conversion.
            masterLinearVolume = Mathf.Clamp01(value);
            UpdateMasterGroup();
        }
    }

    public float SfxGroupLinearVolume
    {
        get => sfxLinearVolume;
        set
        {
            sfxLinearVolume = value;
            UpdateSfxGroup();
        }
    }

    public float MusicGroupLinearVolume
    {
        get => musicGroupLinearVolume;
        set
        {
            musicGroupLinearVolume = value;
            UpdateMusicGroup();
        }
    }

    public bool SfxMute
    {
        get => sfxMute;
        set
        {
            sfxMute = value;
            UpdateSfxGroup();
        }
    }

    public bool MusicMute
    {
        get => musicMute;
        set
        {
            musicMute = value;
            UpdateMusicGroup();
        }
    }

    public bool MasterMute
    {
        get => masterMute;
        set
        {
            masterMute = value;
            UpdateMasterGroup();
        }
    }

    private void UpdateSfxGroup()
    {
        SfxGroup.audioMixer.SetFloat("SfxVolume", sfxMute ? muteValue : LinearToLogAudio(sfxLinearVolume));
    }

    private void UpdateMusicGroup()
    {
        MusicGroup.audioMixer.SetFloat("MusicVolume", musicMute ? muteValue : LinearToLogAudio(musicGroupLinearVolume));
    }

    private void UpdateMasterGroup()
    {
        mainAudioMixer.SetFloat("MasterVolume", masterMute ? muteValue : LinearToLogAudio(masterLinearVolume));
    }

    public void Initialize()
    {
        if (mainAudioMixer == null)
        {
            mainAudioMixer = Resources.Load<AudioMixer>("Audio/MainAudioMixer");
        }

        if (mainAudioMixer != null)
        {
            // Takes the first match of each search, so an empty result throws here.
            SfxGroup = mainAudioMixer.FindMatchingGroups("SFX")[0];
            MusicGroup = mainAudioMixer.FindMatchingGroups("Music")[0];
        }
    }

    /// <summary>
    /// Works in 0.0001 - 1.0 range.
    /// </summary>
    private float LinearToLogAudio(float linearVolume)
    {
        // Example: 0.5 gives 20 × log10(0.5) ≈ -6.02 dB, 1.0 gives 0 dB, and 0.0001 gives -80 dB,
        // the same level used for mute.
        return Mathf.Log10(Mathf.Clamp01(linearVolume)) * 20f;
    }
}
