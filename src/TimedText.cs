using TMPro;
using UnityEngine;

public class TimedText : MonoBehaviour
{
	#region PROPERTIES

	[SerializeField]
	private CanvasGroup group;
	[SerializeField]
	private Animator animator;
	[SerializeField]
	private float fadeDuration;
	[SerializeField]
	private AnimationCurve fadeCurve;
	public string Text
	{
		get
		{
			// Without a text component, reads give an empty string and writes are dropped.
			if(textComponent != null)
				return textComponent.text;
			else return "";
		}
		set
		{
			if(textComponent != null)
				textComponent.text = value;
		}
	}
	[SerializeField]
	private TextMeshProUGUI textComponent;

	[Header("Fade Cycle")]
	[SerializeField]
	private bool cycleAfterFade;
	[SerializeField]
	private float cycleDuration;

	private bool active;
	private float fadeTimer;

	private Coroutine fadeCoroutine;
	#endregion

	#region METHODS

	private void Update()
	{
		if(cycleAfterFade == false) return;

		// Cycles the bonus label
		if(active && group.alpha <= 0)
		{
			// Once fully faded out, this waits cycleDuration before fading back in. This loop only
			// ever fades in.
			fadeTimer -= Time.deltaTime;
			if(fadeTimer < 0)
			{
				fadeTimer = cycleDuration;
				Fade(true);
			}
		}
	}

	/// <summary>
	/// Called whenever a new bonus awake and appears. Not to be confused with the entrance of cycled fade.
	/// </summary>
	/// <param name="value"></param>
	/// <param name="useTransition"></param>
	public void SetActive(bool value, bool useTransition = true)
	{
		if(animator)
			animator.SetBool("Active", value);

		active = value;

		// Whenever the bonus is awooken, the time until the texts cycles is restarted.
		if(useTransition)
		{
			Fade(value);
		}
		else
		{
			// A running fade would otherwise overwrite the alpha set next.
			if(fadeCoroutine != null)
				StopCoroutine(fadeCoroutine);
			group.alpha = value ? 1 : 0;
		}

		if(value)
		{
			fadeTimer = cycleDuration;
		}
	}

	public void Fade(bool value)
	{
		if(fadeCoroutine != null)
		{
			StopCoroutine(fadeCoroutine);
		}

		// Lerping from the alpha at call time lets an interrupted fade continue without a jump.
		float start = group.alpha;
		float target = value ? 1 : 0;
		fadeCoroutine = StartCoroutine(CoroutineUtility.CurveRoutine(fadeDuration, fadeCurve, (t, v) =>
		{
			group.alpha = Mathf.Lerp(start, target, v);
		}));
	}

	#endregion
}
