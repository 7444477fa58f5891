#region USING_DIRECTIVES

using System.Linq;
using UnityEngine;

#endregion

/// <summary>
/// This class handles the <see cref="SpineCharacter"/> as the "main" character, Dwins. It does that by extending the abstract class and adding
/// comemoration animations and actions.
/// </summary>
public class SpineMainCharacter : SpineCharacter
{
	#region FIELDS

	[Header("Main Character")]
	[SerializeField]
	private string comemorationKey = "comemoration_in";
	[SerializeField]
	private string[] comemorationClips = new string[] { "comemoration" };

	protected bool expectingValid;

	private int queuedComemorationID;

	#endregion

	#region PROPERTIES

	/// <summary>
	/// If the expecting state is valid, this value will return true. The reel frames use it to determine whether to plume or not the Dwin.
	/// </summary>
	public bool IsValidExpecting => expectingValid;

	/// <summary>
	/// Public access to the number of times the animation loops during an airplane comemoration.
	/// </summary>
	public int ComemorationLoops { get; private set; }

	#endregion

	#region METHODS

	/// <summary>
	/// Sets the current state to comemoration, and update the animator correctly.
	/// </summary>
	private void ComemorateRaw()
	{
		currentState = State.Comemorate;
		animator.SetBool("Comemorating", true);
		animator.SetTrigger("Comemorate");
		// Any Repeat set earlier is dropped so this comemoration does not consume it.
		animator.ResetTrigger("Repeat");
	}

	/// <summary>
	/// Called by someone external to ask for a comemoration animation. If the character is in a certain state, or playing any specific key, the
	/// comemoration will be queued until possible.
	/// </summary>
	/// <param name="ID"></param>
	public void StartComemoration(int ID)
	{
		// A valid expectation always plays comemoration ID 2.
		if(expectingValid) ID = 2;

		// The request is deferred while hidden, expecting, or mid appear/hide. The next other
		// PlayAnimation call turns into the comemoration.
		if(currentState == State.Inactive || currentState == State.Expecting ||
			currentClip == appearKey || currentClip == hideKey)
		{
			queuedAction = true;
			queuedComemorationID = ID;
			return;
		}

		// LoopID is ID clamped to 0..clip count, plus one. With one clip, 0 gives 1 and any ID
		// above 0 gives 2.
		animator.SetInteger("LoopID", Mathf.Clamp(ID, 0, comemorationClips.Length) + 1);
		ComemorateRaw();
	}

	/// <summary>
	/// Called when the comemoration will only repeat if it already started. This function checks for the clip that is playing, wether it's
	/// already playing, and wether it's almost finished.
	/// </summary>
	/// <param name="ID"></param>
	public void RepeatComemoration(int ID)
	{
		if(currentState == State.Comemorate)
		{
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
			// This requires a clip playing on layer 0; an empty clip info array throws here.
			string clipName = animator.GetCurrentAnimatorClipInfo(0)[0].clip.name;
			// normalizedTime is compared with 0.65, so the repeat is allowed once the state is
			// 65% through.
			if(comemorationClips.Contains(clipName) && info.normalizedTime > 0.65f)
			{
				animator.SetTrigger("Repeat");
				animator.SetInteger("LoopID", Mathf.Clamp(ID, 0, comemorationClips.Length) + 1);
			}
		}
	}

	/// <summary>
	/// Sets up the repeating bool as true and the loops as wanted.
	/// </summary>
	/// <param name="loops"></param>
	public void SetRepeatingComemoration(int loops)
	{
		animator.SetBool("Repeating", true);
		ComemorationLoops = loops;
	}

	/// <summary>
	/// Called once a bonus has already stopped and a new one hasn't started yet. The loops are reduced by one and the return bool says whether
	/// it can continue or not.
	/// </summary>
	/// <returns></returns>
	public bool AdvanceComemorationLoops()
	{
		ComemorationLoops--;
		// With 2 loops this returns true, true, then false on the third call.
		return ComemorationLoops >= 0;
	}

	/// <summary>
	/// Clears up the animator and expecting validation.
	/// </summary>
	public void EndComemoration()
	{
		animator.SetBool("Comemorating", false);
		expectingValid = false;
	}

	/// <summary>
	/// Function called when the reels spin and the character can respond to important frames coming up.
	/// </summary>
	/// <param name="valid"></param>
	/// <param name="reelIndex"></param>
	/// <param name="targetPosition"></param>
	public virtual void Expect(bool valid, int reelIndex, Vector3 targetPosition)
	{
		currentState = State.Expecting;

		expectingValid = valid;
		animator.SetTrigger("Expect");
		animator.SetBool("ExpectValid", valid);
		// Reel 0 maps to LoopID 1.
		animator.SetInteger("LoopID", reelIndex + 1);
	}

	/// <inheritdoc/>
	public override void OnPlayStart()
	{
		if(currentState == State.IdleBreak)
		{
			animator.SetTrigger("Interrupt");
		}

		idleCycleTimer = idleCycleDuration;

		EndComemoration();

		base.OnPlayStart();
	}

	/// <inheritdoc/>
	public override void PlayAnimation(int trackID, string key, bool loop, float timeScale = -1)
	{
		if(queuedAction && key != comemorationKey && key != appearKey && key != hideKey)
		{
			queuedAction = false;
			animator.SetInteger("LoopID", Mathf.Clamp(queuedComemorationID, 0, comemorationClips.Length) + 1);
			currentState = State.Comemorate;
			animator.SetBool("Comemorating", true);
			animator.SetTrigger("Comemorate");
			return;
		}

		base.PlayAnimation(trackID, key, loop, timeScale);
	}

	#endregion
}
