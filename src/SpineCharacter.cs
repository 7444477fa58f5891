#region USING_DIRECTIVES

using NaughtyAttributes;
using Spine;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

#endregion

/// <summary>
/// This class handle a full character animation using Spine.
/// It enables idle animations with a custom clip.
/// It also handle spontaneous animations on random and player interaction.
/// </summary>
public class SpineCharacter : SpineCharacterBase
{
	#region FIELDS

	[Header("Keys")]
	[SerializeField]
	protected string appearKey = "come_in";
	[SerializeField]
	protected string hideKey = "go_out";
	[SerializeField]
	protected float outClipDuration = 1.5f;

	[Header("Appear & Out Loops")]
	[SerializeField]
	protected float startDelay;
	[SerializeField]
	protected float idleDuration;
	[SerializeField]
	protected float outDuration;

	[Header("Runtime")]
	[SerializeField]
	protected string currentClip;
	[SerializeField]
	private bool queuedReturn;
	protected bool queuedAction;

	[Header("Easter Eggs")]
	[SerializeField]
	private EasterEggEntry[] easterEggs;
	private bool playerEasterEgg;

	#endregion

	#region METHODS

	#region Lifecycle

	/// <inheritdoc/>
	protected override void Start()
	{
		// Start is not chained to the base, so currentState keeps its default Inactive and the
		// character waits startDelay seconds before appearing.
		mainTimer = startDelay;
	}

	/// <inheritdoc/>
	protected override void Update()
	{
		// Main timer is used to track when the character should appear, desapear while idle, or just appear.
		// When the character stays idle, the timer is reset with the duration.
		if(currentState == State.Inactive)
		{
			mainTimer -= Time.deltaTime;
			if(mainTimer < 0)
			{
				animator.SetTrigger("Appear");
				currentState = State.Appear;
			}
		}

		else if(currentState == State.Idle)
		{
			mainTimer -= Time.deltaTime;
			if(mainTimer < 0)
			{
				animator.SetBool("Hidden", true);
				mainTimer = outDuration;
				currentState = State.Out;

				OnOutStateEnter();
			}
			else
			{
				base.Update();
			}
		}

		else if(currentState == State.Out)
		{
			mainTimer -= Time.deltaTime;
			// outDuration - mainTimer is the time spent in Out. A queued play start or
			// comemoration cuts Out short once the hide clip has run, e.g. 1.5 s into a 10 s Out.
			// queuedAction stays set here; SpineMainCharacter consumes it.
			if((queuedAction || queuedReturn) && outDuration - mainTimer > outClipDuration)
			{
				mainTimer = -1;
				queuedReturn = false;
			}

			if(mainTimer < 0)
			{
				currentState = State.Idle;

				OnIdleStateEnter();

				mainTimer = idleDuration;
				animator.SetBool("Hidden", false);
			}
		}
	}

	/// <summary>
	/// Called when character transitions into idle state.
	/// </summary>
	protected virtual void OnIdleStateEnter() { }

    /// <summary>
    /// Called when character starts the hide/out animation.
    /// </summary>
    protected virtual void OnOutStateEnter() { }

	#endregion

	/// <summary>
	/// Called by the main game scene to force the character out of an idle state.
	/// </summary>
	public virtual void OnPlayStart()
	{
		if(currentState == State.Idle || currentState == State.IdleBreak)
		{
			mainTimer = idleDuration;
		}

		if(currentState == State.Inactive)
		{
			animator.SetTrigger("Appear");
			currentState = State.Appear;
		}

		if(currentState == State.Out)
		{
			// Update honours this once the hide clip has finished.
			queuedReturn = true;
		}
	}

	/// <inheritdoc/>
	public override void PlayAnimation(int trackID, string key, bool loop, float timeScale = -1)
	{
		base.PlayAnimation(trackID, key, loop, timeScale);

		// If key is appear animation, reset the main timer.
		if(key == appearKey)
		{
			// The idle countdown starts when the appear clip is played, not when the Appear
			// trigger is set.
			mainTimer = idleDuration;
		}

		currentClip = key;
	}

	/// <summary>
	/// Called by a trigger to try playing a random character animation.
	/// To set up animations, <see cref="easterEggs"/>
	/// </summary>
	public virtual void AttemptEasterEggAnimation()
	{
		if(playerEasterEgg || currentState != State.Idle) return;
        if (easterEggs.Length == 0) return;

        // Calculate frequency ranges
        float minFrequency = 0;
		// Ranges are rebuilt in the array elements on every call, each as [sum before, sum after).
		// Frequencies 1 and 3 give [0,1) and [1,4).
		for(int i = 0; i < easterEggs.Length; i++)
		{
            // Add occurernce frequency
            easterEggs[i].range.x = minFrequency;
			minFrequency += easterEggs[i].occurenceFrequency;
			easterEggs[i].range.y = minFrequency;
		}

		// Pick a random range
		float rng = Random.Range(0f, minFrequency);
		// Entries with zero frequency never match. If none match, the default struct comes back
		// and the routine does nothing.
		EasterEggEntry egg = easterEggs.FirstOrDefault((e) => e.range.x <= rng && e.range.y > rng && e.occurenceFrequency > 0);

		// Play it
		StartCoroutine(PlayEggAndRestoreIdleRoutine(egg));
	}

    /// <summary>
    /// Patlays a easter egg based of occurernce state in <see cref="easterEggs"/>, and waits for it to be completed to return to idle animation.
    /// </summary>
    /// <param name="egg"></param>
    /// <returns></returns>
    private IEnumerator PlayEggAndRestoreIdleRoutine(EasterEggEntry egg)
	{
		if(!egg.Equals(default(EasterEggEntry)))
		{
			playerEasterEgg = true;

			PlayAnimation(egg.key, egg.loop);

			InvokeAlternatives.Invoke(this, egg.onPlaySoundDelay, () => Singleton<SoundManager>.Instance.PlaySingle(egg.onPlaySound));

			if(egg.onPlayEvent != null)
			{
				InvokeAlternatives.Invoke(this, egg.onPlayDelay, () => egg.onPlayEvent.Invoke());
			}
		}
		else yield break;

		yield return new WaitWhile(() => !MainAnimationComplete);

		playerEasterEgg = false;

		// The idle loop is restored only if no other state took over while the egg played.
		if(currentState == State.Idle)
		{
			PlayAnimationLooping(idleKey);
		}
	}

	#endregion

	#region CLASSES

	[System.Serializable]
	public struct EasterEggEntry
	{
		public string key;
		public bool loop;
		public float occurenceFrequency;
		public float onPlayDelay;
		public float onPlaySoundDelay;
		public CustomAudioClip onPlaySound;
		public UnityEvent onPlayEvent;
		[HideInInspector]
		public Vector2 range;
	}

	#endregion
}
