/*
 * Shakes one or more transforms from a shared Shaker, scaling the offset per transform, and tweens
 * their local Z. Awake records each root's starting local position. The shake callback adds the
 * scaled offset to that base position while keeping the Z offset a MoveCameraZ tween has applied.
 * A reset kills the Z tweens and restores the recorded positions. shakeMultiplierPerCamera and the
 * value array passed to MoveCameraZ are indexed alongside shakeRoot, so each needs at least as
 * many entries as shakeRoot.
 */
using UnityEngine;

public class RTR_CameraShake : MonoBehaviour
{
	[SerializeField]
	private Shaker				shaker;
	[SerializeField]
	private Transform[] 		shakeRoot;
	[SerializeField]
	private float[]				shakeMultiplierPerCamera;

	private Vector3[]			shakeRootInitialPos;
	private Coroutine           cameraShakeRoutine;

	private DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>[] moveZAnimation;

	private void Awake()
	{
		moveZAnimation = new DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>[shakeRoot.Length];
		
		shakeRootInitialPos = new Vector3[shakeRoot.Length];
		for(int i = 0; i < shakeRoot.Length; i++)
		{
			shakeRootInitialPos[i] = shakeRoot[i].localPosition;
		}
	}

	public void PlayCameraShake(float duration = 0.3f, float shakeMultiplier = 1, bool resetAtStart = false)
	{
		// Any running shake is stopped first. Positions are only snapped back here when
		// resetAtStart is true.
		StopCameraShake(resetAtStart);
		shaker.duration = duration;
		cameraShakeRoutine = shaker.Play(this, (shakeResult) =>
		{
			for(int i = 0; i < shakeRoot.Length; i++)
			{
				// Worked example: initial position (0,0,-10), a root tweened to z -8, shake result
				// (0.2,0.1,0), shakeMultiplier 2 and per-camera factor 0.5. The offset is
				// (0.2,0.1,0) plus 2 forward, which gives (0.2,0.1,-8).
				shakeRoot[i].transform.localPosition = shakeRootInitialPos[i] + (shakeResult * shakeMultiplier * shakeMultiplierPerCamera[i]) + (shakeRoot[i].transform.localPosition.z - shakeRootInitialPos[i].z) * Vector3.forward;
			}
		}, ResetCameraPositions);
	}
	
	public void StopCameraShake(bool reset = true)
	{
		if(cameraShakeRoutine != null)
		{
			StopCoroutine(cameraShakeRoutine);
			cameraShakeRoutine = null;
		}
		
		shaker.Stop();

		if(reset)
		{
			ResetCameraPositions();
		}
	}

	public void MoveCameraZ(float[] value, float duration)
	{
		for(int i = 0; i < shakeRoot.Length; i++)
		{
			// The tweens are stored so that a reset can kill them before restoring positions.
			moveZAnimation[i] = DG.Tweening.ShortcutExtensions.DOLocalMoveZ(shakeRoot[i].transform, value[i], duration);
		}
	}

	private void ResetCameraPositions()
	{
		for(int i = 0; i < shakeRoot.Length; i++)
		{
			// Killing the tween first stops a running Z move from pulling the root away again
			// after it is restored.
			DG.Tweening.TweenExtensions.Kill(moveZAnimation[i]);
			shakeRoot[i].localPosition = shakeRootInitialPos[i];
		}
	}
}
