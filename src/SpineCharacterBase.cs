#region USING_DIRECTIVES

using NaughtyAttributes;
using Spine;
using UnityEngine;

#endregion

/// <summary>
/// This class handles character animations on idle state.
/// To handle idle break logic, use <see cref="SpineCharacter"/>
/// </summary>
public class SpineCharacterBase : SpineControllerBase
{
    #region FIELDS

    [Header("Idle Loops")]
	[SerializeField]
	protected string idleKey = "idle";
	[SerializeField]
	protected int idleBreakClips = 3;

	[Header("Character")]
	[SerializeField]
	protected Animator animator;
	[SerializeField]
	protected float idleCycleDuration;

	[Header("Runtime")]
	[SerializeField]
	protected State currentState;
	[SerializeField]
	protected float mainTimer;
	[SerializeField]
	protected float idleCycleTimer;

	#endregion

	#region PROPERTIES

	public State CurrentState => currentState;

	#endregion

	#region METHODS

	#region Lifecycle

	protected virtual void Start()
	{
		currentState = State.Idle;
	}

	protected virtual void Update()
	{
		// Idle breaks are timed only in plain Idle, and the timer is refilled whenever idleKey
		// plays.
		if(currentState == State.Idle)
		{
			// Manages idle break timer.
			idleCycleTimer -= Time.deltaTime;
			if(idleCycleTimer < 0)
			{
				animator.SetTrigger("IdleBreak");
				// Integer Random.Range excludes the maximum, so with idleBreakClips 3 this picks 1
				// or 2.
				animator.SetInteger("LoopID", Random.Range(1, idleBreakClips));
				// The state stays IdleBreak until idleKey is played again through PlayAnimation.
				currentState = State.IdleBreak;
			}
		}
	}

	#endregion

	/// <inheritdoc/>
	public override void PlayAnimation(int trackID, string key, bool loop, float timeScale = -1)
	{
		base.PlayAnimation(trackID, key, loop, timeScale);

		// Whenever the idle key is played, the idle break timer and state is reset
		if(key == idleKey)
		{
			currentState = State.Idle;
			idleCycleTimer = idleCycleDuration;
		}
	}

    #endregion

    #region ENUMS

    public enum State
	{
		Inactive,
		Appear,
		Idle,
		IdleBreak,
		Out,
		Comemorate,
		Flying,
		Expecting
	}

	#endregion
}
