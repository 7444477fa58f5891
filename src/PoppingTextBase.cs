/*
 * Shows a text for a set time by turning the animator's Visible bool on, waiting, then turning it
 * off. Subclasses choose which text component receives the string. Overloads without a duration
 * use the default.
 */
using System.Collections;
using _Core._Scripts.Utility;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public abstract class PoppingTextBase : MonoBehaviour
{
    [SerializeField] private float defaultDuration;
    [SerializeField] private float animationSpeed;
    [SerializeField] private Animator anim;

    public abstract void SetText(string value);

    private void Start()
    {
        // Passes the configured playback speed to the animator once, at start.
        anim.SetFloat("AnimationSpeed", animationSpeed);
    }

    public void Appear(float duration)
    {
        StartCoroutine(AppearSequence(duration));
    }

    public void Appear()
    {
        Appear(defaultDuration);
    }

    /// <summary>
    /// The text is set right after the show starts, within the same call.
    /// </summary>
    public void Appear(float duration, string textValue)
    {
        Appear(duration);
        SetText(textValue);
    }

    public void Appear(string textValue)
    {
        Appear(defaultDuration, textValue);
    }

    /// <summary>
    /// Overlapping calls each run their own wait, so the earliest wait to finish hides the text.
    /// </summary>
    private IEnumerator AppearSequence(float duration)
    {
        anim.SetBool("Visible", true);
        yield return YieldInstructionUtility.RequestWaitForSeconds(duration, true, false);
        anim.SetBool("Visible", false);
    }
}
