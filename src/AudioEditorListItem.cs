/*
 * A pooled UI row that shows one audio source by name, coloured by its mixer group, or a plain
 * track entry. SetObject subscribes to the AudioPoolObject's crossfade and custom-audio events.
 * While a crossfade runs, the row's alpha blinks in a coroutine started on the host MonoBehaviour,
 * and the end of the crossfade restores full alpha and the name. PrepareToDespawn unsubscribes
 * those handlers, stops the blink and can fade the row out. OnDespawn then stops that fade, raises
 * OnDespawned and clears the item.
 */
using QuavoVia.Easing;
using QuavoVia.Pool;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class AudioEditorListItem : PoolObjectBehaviour
{
    #region FIELDS

    [SerializeField] private Color trackColor = new Color(0.15F, 0.89F, 0.2F); //Green
    [SerializeField] private Color musicColor = new Color(0.15F, 0.22F, 0.8F); //Blue
    [SerializeField] private Color sfxColor = new Color(0.8F, 0.4F, 0F); //Orange

    private CanvasGroup canvasGroup;

    [SerializeField] private AnimationCurve despawnFadeCurve;
    [SerializeField] private TMP_Text textComponenet;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private AudioMixerGroup musicGroup;

    /// <summary>
    /// The handles are kept so that a new blink or a despawn can stop the coroutine running on
    /// host.
    /// </summary>
    private Coroutine crossFadeBlinkCoroutine, fadeOutCoroutine;

    /// <summary>
    /// The MonoBehaviour that runs this row's coroutines; it is set only by SetObject.
    /// </summary>
    private MonoBehaviour host;

    #endregion

    #region PROPERTIES

    public AudioPoolObject AudioPoolObject { get; private set; }

    #endregion

    #region METHODS

    #region Lifecycle

    private void OnEnable()
    {
        // The null check limits this setup to the first enable of the pooled row.
        if (canvasGroup == null)
        {
            DontDestroyOnLoad(this);
            canvasGroup = GetComponent<CanvasGroup>();
        }
    }

    #endregion

    public void SetObject(AudioPoolObject item, MonoBehaviour host)
    {
        this.host = host;
        item.OnCrossFadeStart += Item_OnCrossFadeStart;
        item.OnCrossFadeEnd += Item_OnCrossFadeEnd;

        item.OnSetCustomAudio += Item_OnSetCustomAudio;
        if (!canvasGroup)
            canvasGroup = GetComponent<CanvasGroup>();

        canvasGroup.alpha = 1F;
        textComponenet.text = item.name;

        AudioPoolObject = item;

        // Any group other than musicGroup, including none, gets sfxColor.
        backgroundImage.color = (item.OutputAudioMixerGroup == musicGroup) ? musicColor : sfxColor;
    }

    private void Item_OnSetCustomAudio(AudioPoolObject audioPoolObject)
    {
        textComponenet.text = audioPoolObject.name;
    }

    private void Item_OnCrossFadeStart(AudioPoolObject audioPoolObject)
    {
        // An inactive row starts no blink.
        if (!gameObject.activeInHierarchy) return;

        // A second crossfade start restarts the blink instead of stacking another coroutine.
        if (crossFadeBlinkCoroutine != null)
            host.StopCoroutine(crossFadeBlinkCoroutine);

        crossFadeBlinkCoroutine = host.StartCoroutine(BlinkEffect());
    }

    private void Item_OnCrossFadeEnd(AudioPoolObject audioPoolObject)
    {
        if (crossFadeBlinkCoroutine != null && gameObject.activeInHierarchy)
            host.StopCoroutine(crossFadeBlinkCoroutine);
        canvasGroup.alpha = 1F;
        textComponenet.text = audioPoolObject.name;
    }

    private IEnumerator BlinkEffect()
    {
        // Each value of the eased routine is written to the row's alpha; the blink ends only when
        // crossfade end or despawn stops it.
        yield return CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(1, 0.6F, 0.35F, EAnimTimeType.DURATION, -1, true, 1F), Interpolator.Get(EaseStyle.QuadEaseInOut), (result) =>
        {
            canvasGroup.alpha = result.value;
        }, null);
    }

    public void SetTrackObject(string name)
    {
        canvasGroup.alpha = 1F;
        // A track row holds no AudioPoolObject, so PrepareToDespawn skips unsubscribing for it.
        AudioPoolObject = null;
        textComponenet.text = name;
        backgroundImage.color = trackColor;
    }

    public void PrepareToDespawn(float timeToDespawn)
    {
        // Unsubscribing here keeps this row from reacting to the item's events after the row is
        // reused for another item.
        if (AudioPoolObject != null)
        {
            AudioPoolObject.OnCrossFadeStart -= Item_OnCrossFadeStart;
            AudioPoolObject.OnCrossFadeEnd -= Item_OnCrossFadeEnd;
            AudioPoolObject.OnSetCustomAudio -= Item_OnSetCustomAudio;

            if (crossFadeBlinkCoroutine != null)
                host.StopCoroutine(crossFadeBlinkCoroutine);

            canvasGroup.alpha = 1F;
        }
        AudioPoolObject = null;

        // With zero or negative time, or no host, no fade runs and the row keeps its current alpha
        // until despawn.
        if (timeToDespawn > 0 && host != null)
        {
            fadeOutCoroutine = CoroutineUtility_Extensions.FadeOutCanvas(canvasGroup, host, timeToDespawn, Interpolator.Get(despawnFadeCurve), null);
        }
    }

    public event Action OnDespawned;

    public override void OnDespawn()
    {
        // Stopping the fade keeps it from writing alpha into the row once the pool reuses it.
        if (fadeOutCoroutine != null)
            host.StopCoroutine(fadeOutCoroutine);
        OnDespawned?.Invoke();
        AudioPoolObject = null;
        base.OnDespawn();
    }

    #endregion
}
