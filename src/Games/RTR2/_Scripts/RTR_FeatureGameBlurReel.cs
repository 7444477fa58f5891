/*
 * Runs a timed blur spin on a reel. After the delay it resets to the default position and scrolls
 * down every frame for the given duration, wrapping to the reset position with new symbol sprites
 * each time it passes minY. It then drops faster until it reaches maxY and calls onComplete. A new
 * spin cancels the running one through the reelSpinCoroutine field, which StopReelSpin also uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.RTR2._Scripts
{
	public class RTR_FeatureGameBlurReel:RTR_BlurReel
	{
		public void StartSpining(float speed, float duration, float delay, Action onComplete = null)
		{
			if(reelSpinCoroutine != null)
			{
				StopCoroutine(reelSpinCoroutine);
			}
			reelSpinCoroutine = StartCoroutine(SpinCO());

			IEnumerator SpinCO()
			{
				yield return new WaitForSeconds(delay);

				transform.localPosition = defaultPosition;

				float currentTime = 0;
				
				while(currentTime < duration)
				{
					// The step is taken per frame, not scaled by deltaTime, while duration is
					// counted with deltaTime; speed 30 moves 10 units per frame here and 30 after
					// the tripling below.
					transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y - speed*(0.3333333f));

					if(transform.localPosition.y <= minY)
					{
						transform.localPosition = resetPosition;
						ChangeSymbolSprites();
					}

					currentTime += Time.deltaTime;
					yield return null;
				}

				speed *= 3f;

				while(transform.localPosition.y > maxY)
				{
					transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y - speed*(0.3333333f));
					yield return null;
				}
				
				onComplete?.Invoke();
				yield break;
			}
		}

		public void StopReelSpin()
		{
			if(reelSpinCoroutine != null)
			{
				StopCoroutine(reelSpinCoroutine);
				// Stopping the coroutine this way skips its onComplete call.
				transform.localPosition = new Vector3(transform.localPosition.x, maxY);
			}
		}
	}
}
