/*
 * A popup that plays its appear timeline, then closes at once and plays its disappear timeline,
 * showing a cash-formatted value given through SetValue.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace ELNEVIA
{
	public abstract class FG2PopupValueBase : ELNEVIA_PopupBase
	{
		[SerializeField]
		protected TextMeshProUGUI valueText;

		public override RoutineCancelToken Show()
		{
			Coroutine coroutine = StartCoroutine(ShowRoutine());
			// Cancelling jumps the outro timeline to its last frame, so the popup ends in its
			// closed look with both flags cleared.
			return new RoutineCancelToken(this, coroutine, delegate
			{
				IsOpen = false;
				IsClosing = false;
				appearTimeline.Stop();
				disappearTimeline.time = disappearTimeline.duration;
				disappearTimeline.Evaluate();
			});
		}

		public virtual void SetValue(int value)
		{
			valueText.text = value.FormatCash();
		}

		private IEnumerator ShowRoutine()
		{
			IsOpen = false;
			IsClosing = false;
			PopUpIntroSfx.Play();
			yield return appearTimeline.PlayDelayed(0f);
			IsOpen = true;
			Close();
			PopUpOutroSfx.Play();
			yield return disappearTimeline.PlayDelayed(0f);
			IsOpen = false;
			IsClosing = false;
		}
	}
}
