/*
 * Operator settings for system master volume, door alarm volume and a three-step game volume used
 * by audio test playback. Awake loads the current master and alarm volumes into their sliders and
 * stops every test. Slider handlers write straight back to the system volume or the cabinet model.
 * Each audio test toggles between play and stop, with its source volume set to the game volume
 * ratio times the clip's own volume, and tests are stopped again whenever the panel is disabled.
 */
using UnityEngine;

using UnityEngine.UI;

using System.Collections;

using Debug = UnityEngine.Debug;

using _Core._Scripts.Utility;

using com.telbeno.cabinet;

using com.telbeno.utils;



public class SettingsPanel : OperatorPanel

{

    #region INSPECTOR

    [Header("Master Volume")]

    [SerializeField] Slider masterVolumeSlider;

    [Header("Alarm volume")]

    [SerializeField] AudioSource testAudioSource;

    [SerializeField] AudioClip testAudioClip;

    [SerializeField] Slider doorAlarmVolumeSlider;

    [Header("Game Volume Level")]

    [SerializeField] Slider gameVolumeSlider;

    [SerializeField] Text gameVolumeSliderText;

    string[] gameVolumeNames = { "LOW", "MID", "HIGH" };



    /// <summary>
    /// Parallel to gameVolumeNames: index 0 is LOW at 0.15, 1 is MID at 0.5 and 2 is HIGH at 1.0.
    /// </summary>
    float[] gameVolumeValues = { 0.15f, 0.5f, 1.00f };

    float gameVolumeRatio = 0.5f;

    [Header("Panel Layout")]

    [SerializeField] VerticalLayoutGroup layout;



    [SerializeField] AudioTest[] audioTests;



    [System.Serializable]

    public struct AudioTest

    {

        public CustomAudioClip customClip;

        public AudioSource audioSource;

        public Text buttonText;

        public Coroutine auxRoutine;
    }

    #endregion



    #region INITIALIZATION



    private void Awake()

    {

        StartVolumeSlider();

        StartAlarmVolumeSlider();

        StopAllTests();

    }

    void OnEnable()

    {
        InvokeAlternatives.Invoke(this, 0.1f, () => { layout.spacing = 30.1f; });
    }

    void OnDisable()

    {

        StopAllTests();

    }



    #endregion



    #region VOLUME



    private float GetMasterVolume()

    {

        return SOUtils.GetSystemVolume(SOUtils.VolumeUnit.NORMALIZED);

    }



    private void SetMasterVolume(float vol)

    {

        SOUtils.SetSystemVolume(vol, SOUtils.VolumeUnit.NORMALIZED);

    }



    private void StartVolumeSlider()

    {

        masterVolumeSlider.value = GetMasterVolume();

    }



    public void OnVolumeSliderChange()

    {

        SetMasterVolume(masterVolumeSlider.value);

    }



    private void SetAlarmVolume(float vol)

    {

        Cabinet.model.alarmVolume.Value = vol;

    }



    private void StartAlarmVolumeSlider()

    {

        doorAlarmVolumeSlider.value = Cabinet.model.alarmVolume.Value;

        testAudioSource.volume = doorAlarmVolumeSlider.value;

        // The alarm_loop resource is loaded only when neither the source nor the serialized field
        // already holds a clip.
        if (testAudioSource.clip == null && testAudioClip == null)

        {

            testAudioClip = Resources.Load<AudioClip>("alarm_loop");

            testAudioSource.clip = testAudioClip;

        }

    }



    public void OnDoorVolumeSliderChange()

    {

        SetAlarmVolume(doorAlarmVolumeSlider.value);

    }


    public void OnGameVolumeLevelSliderChange()
    {
        // The slider value is truncated to an index, so the slider must range from 0 to 2. For
        // example, value 1 gives MID and a ratio of 0.5, and a clip whose Volume is 0.8 then plays
        // at 0.4.
        gameVolumeSliderText.text = gameVolumeNames[(int)gameVolumeSlider.value];

        gameVolumeRatio = gameVolumeValues[(int)gameVolumeSlider.value];

        SetAllTestsVolume(gameVolumeRatio);

    }

    #endregion



    #region AUDIO_TEST



    public void PlayAudioTest(int testIndex)

    {

        // Out-of-range indexes are clamped, so -1 plays the first test and a too-large index plays
        // the last.
        AudioTest test = audioTests[Mathf.Clamp(testIndex, 0, audioTests.Length - 1)];



        if (!test.audioSource.isPlaying) PlayTest(test);

        else StopTest(test);

    }



    private void PlayTest(AudioTest audioTest)

    {

        AudioSource source = audioTest.audioSource;

        // Ignoring the listener volume leaves the test level set only by this source's own volume.
        source.ignoreListenerVolume = true;

        source.clip = audioTest.customClip.audioClip;

        source.volume = gameVolumeRatio * audioTest.customClip.Volume;

        source.Play();

        audioTest.buttonText.text = "STOP";
        // Looping clips keep the STOP label until stopped by hand, and only non-looping clips get
        // a routine to restore the PLAY label.
        if (!source.loop)
        {
            audioTest.auxRoutine = this.StartCoroutine(AudioTest_Routine(audioTest));
        }
    }



    private void StopTest(AudioTest audioTest)

    {

        audioTest.audioSource.Stop();

        audioTest.buttonText.text = "PLAY";

        if (audioTest.auxRoutine != null) StopCoroutine(audioTest.auxRoutine);

    }



    private void StopAllTests()

    {

        for (int i = 0; i < audioTests.Length; i++)

        {

            StopTest(audioTests[i]);

        }

        // Also stops every coroutine this component started, including the label routines.
        StopAllCoroutines();

    }



    private void SetAllTestsVolume(float vol)

    {

        for (int i = 0; i < audioTests.Length; i++)

        {

            audioTests[i].audioSource.volume = vol * audioTests[i].customClip.Volume;

        }

    }



    IEnumerator AudioTest_Routine(AudioTest audioTest)

    {

        // Waits the clip length plus 0.2 seconds, then restores PLAY only if the source has
        // actually stopped.
        yield return YieldInstructionUtility.RequestWaitForSeconds(audioTest.customClip.audioClip.length + 0.2f);

        if (!audioTest.audioSource.isPlaying) audioTest.buttonText.text = "PLAY";

    }



    #endregion
}
