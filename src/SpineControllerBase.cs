/*
 * Wraps a Spine SkeletonAnimation. Every PlayAnimation overload calls SetAnimation on a track and
 * then refreshes wairForAnimation, a yield instruction bound to the track-0 entry that is current
 * at that moment. All the string convenience overloads route through the virtual overload that
 * takes an int, a string, a bool and a float, on track 0, so subclasses that override that
 * overload see those calls too. PauseAt and Unpause change the AnimationState's TimeScale, which
 * applies to every track.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;

public class SpineControllerBase : MonoBehaviour
{
	[SerializeField]
	protected SkeletonAnimation skeleton;

	public SkeletonAnimation Skeleton => skeleton;

	/// <summary>
	/// A coroutine that waits for this to become true keeps waiting while track 0 is empty.
	/// </summary>
	public bool MainAnimationComplete
	{
		get
		{
			if(skeleton.AnimationState.GetCurrent(0) == null)
			{
				return false;
			}

			return skeleton.AnimationState.GetCurrent(0).IsComplete;
		}
	}

	public WaitForSpineAnimationComplete wairForAnimation { get; private set; }

	#region METHODS

	public void SetSkeletonData(SkeletonDataAsset data)
	{
		skeleton.skeletonDataAsset = data;
	}

    public virtual void SetSortingOrder(int value)
    {
        if(skeleton.meshRenderer != null)
        {
            skeleton.meshRenderer.sortingOrder = value;
        }
    }

    /// <summary>
    /// Generic function to access Skeleton and AnimationState and play the selected animation.
    /// </summary>
    /// <param name="layerID">0 is considered the main animation.</param>
    /// <param name="key"></param>
    /// <param name="loop"></param>
    /// <param name="timeScale"></param>
    public virtual void PlayAnimation(int layerID, string key, bool loop, float timeScale = -1)
	{
        skeleton.AnimationState.SetAnimation(layerID, key, loop);

        // A timeScale of -1 keeps the current TimeScale; any other value stays in force for the
        // animations that follow.
        if(timeScale != -1) skeleton.AnimationState.TimeScale  = timeScale;

        // The wait is bound to track 0 even when layerID is another track.
        wairForAnimation = new WaitForSpineAnimationComplete(skeleton.AnimationState.GetCurrent(0), true);
	}

	public virtual void PlayAnimation(int layerID, Spine.Animation asset, bool loop)
	{
        skeleton.AnimationState.SetAnimation(layerID, asset, loop);

        wairForAnimation = new WaitForSpineAnimationComplete(skeleton.AnimationState.GetCurrent(0), true);
	}

	public void PlayAnimation(string key, bool loop, float timeScale = -1) => PlayAnimation(0, key, loop, timeScale);

	public void PlayAnimation(string key, bool loop) => PlayAnimation(0, key, loop, -1);

	public void PlayAnimationOneShot(string key) => PlayAnimation(key, false);

	public void PlayAnimationLoopingTimeScaled(string key, float timeScale = -1) => PlayAnimation(key, true, timeScale);

	public void PlayAnimationLooping(string key) => PlayAnimation(key, true);

	public void PauseAt(float time = -1)
	{
		// With no state or no tracks there is nothing to pause, so the call does nothing.
		if(skeleton.AnimationState == null || skeleton.AnimationState.Tracks.Count == 0)
		{
			return;
		}

		// An optional time moves track 0 to that point before the whole state freezes.
		if(time != -1) skeleton.AnimationState.GetCurrent(0).TrackTime = time;
		skeleton.AnimationState.TimeScale = 0;
	}

	public void Unpause()
	{
		if(skeleton.AnimationState == null || skeleton.AnimationState.Tracks.Count == 0)
		{
			return;
		}
		// Unpause restores a scale of 1, not a scale set earlier through PlayAnimation.
		skeleton.AnimationState.TimeScale = 1;
	}

	#endregion
}
