/*
 * Wraps a Spine SkeletonGraphic with helpers to play, pause and resume animations. Each
 * PlayAnimation overload sets an animation on a track and then builds a
 * WaitForSpineAnimationComplete from track 0's current entry, which subclasses yield on in
 * coroutines. Pausing and resuming set the TimeScale of the whole AnimationState, so they affect
 * every track at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

public class RTR_BaseSpineUI : MonoBehaviour
{
	[SerializeField] protected SkeletonGraphic skeleton;
	public SkeletonGraphic Skeleton => skeleton;
	/// <summary>
	/// Returns false when track 0 has nothing playing, instead of reading IsComplete from a null
	/// entry.
	/// </summary>
	public bool			   MainAnimationComplete => skeleton.AnimationState.GetCurrent(0) == null ? false : skeleton.AnimationState.GetCurrent(0).IsComplete;
	public WaitForSpineAnimationComplete wairForAnimation { get; private set; }

	public virtual void PlayAnimation(int layerID, string key, bool loop, float timeScale = -1)
	{
		skeleton.AnimationState.SetAnimation(layerID, key, loop);

		// -1 keeps the current time scale. Any other value, including 0, replaces the time scale
		// of the whole state, not just this track.
		if (timeScale != -1)
			skeleton.AnimationState.TimeScale = timeScale;

		// The wait object is built from track 0's entry whatever layerID is.
		wairForAnimation = new WaitForSpineAnimationComplete(skeleton.AnimationState.GetCurrent(0), false);
	}
	public virtual void PlayAnimation(int layerID, Spine.Animation asset, bool loop)
	{
		skeleton.AnimationState.SetAnimation(layerID, asset, loop);

		wairForAnimation = new WaitForSpineAnimationComplete(skeleton.AnimationState.GetCurrent(0), false);
	}

	public void PlayAnimation(string key, bool loop, float timeScale = -1) { PlayAnimation(0, key, loop, timeScale); }
	public void PlayAnimation(string key, bool loop) { PlayAnimation(0, key, loop); }
	public void PlayAnimationOneShot(string key) { PlayAnimation(key, false); }
	public void PlayAnimationLoopingTimeScaled(string key, float timeScale = -1) { PlayAnimation(key, true, timeScale); }
	public void PlayAnimationLooping(string key) { PlayAnimation(key, true); }

	public void PauseAt(float time = -1)
	{
		// Returns early when the state is missing or has no tracks yet.
		if (skeleton.AnimationState == null || skeleton.AnimationState.Tracks.Count == 0) 
            return;
		
		// A time other than -1 first moves track 0 to that time, then freezes it there; -1 freezes
		// at the current time.
		if (time != -1)
			skeleton.AnimationState.GetCurrent(0).TrackTime = time;
		
		skeleton.AnimationState.TimeScale = 0;
	}
	
	public void Unpause()
	{
		if (skeleton.AnimationState == null || skeleton.AnimationState.Tracks.Count == 0) 
            return;
		
		// Resumes at speed 1, which replaces any custom time scale set by PlayAnimation.
		skeleton.AnimationState.TimeScale = 1;
	}
}
