/*
 * Spins a reel until told to stop. After the delay the reel scrolls down each frame for as long as
 * canLoop is true, wrapping to the reset position with new symbol sprites whenever it passes minY.
 * Once SetLoopStatus(false) is called it falls through to a triple-speed settle down to maxY and
 * then calls onComplete. StopReelSpin instead cancels the spin and settles at double speed in its
 * own coroutine, snapping to maxY at the end without calling the spin's onComplete.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Games.RTR2._Scripts
{
	public class RTR_MainGameBlurReel:RTR_BlurReel
	{
		private bool canLoop = false;

		public void StartSpining(float speed, float delay, Action onComplete = null)
		{
			if(reelSpinCoroutine != null)
			{
				StopCoroutine(reelSpinCoroutine);
			}
			reelSpinCoroutine = StartCoroutine(SpinCO(speed, delay, onComplete));
		}

		private IEnumerator SpinCO(float speed, float delay, Action onComplete = null)
		{
			yield return new WaitForSeconds(delay);

			transform.localPosition = defaultPosition;

			// canLoop is first read after the delay and then once per frame, so if it is still
			// false when the delay ends, the reel goes straight to the settle phase.
			while(canLoop)
			{
				transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y - speed*(SPEED_MULTIPLIER));

				if(transform.localPosition.y <= minY)
				{
					transform.localPosition = resetPosition;
					ChangeSymbolSprites();
				}

				yield return null;
			}

			speed *= 3f;
			while(transform.localPosition.y > maxY)
			{
				transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y - speed*(SPEED_MULTIPLIER));
				yield return null;
			}
			
			onComplete?.Invoke();
			yield break;
		}

		public void SetLoopStatus(bool value)
		{
			canLoop = value;
		}
		
		public void StopReelSpin(float speed)
		{
			if (reelSpinCoroutine != null)
			{
				StopCoroutine(reelSpinCoroutine);
			}
			
			if (reelStopCoroutine != null)
			{
				StopCoroutine(reelStopCoroutine);
			}
			
			// The stop loop ends once y is at or below maxY, so this final snap removes whatever
			// overshoot the last step left.
			reelStopCoroutine = StartCoroutine(StopSpinCO(speed * 2, () => { transform.localPosition = new Vector3(transform.localPosition.x, maxY); }));
		}

		private IEnumerator StopSpinCO(float speed, Action onComplete = null)
		{
			while(transform.localPosition.y > maxY)
			{
				transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y - speed*(SPEED_MULTIPLIER));
				yield return null;
			}
			
			onComplete?.Invoke();
			yield break;
		}
	}
}
