using System;
using System.Collections;
using UnityEngine;
using com.telbeno.common.log;

/// <summary>
/// Interface class where bonuses sould implements this class.
/// </summary>
public abstract class BonusBase : MonoBehaviour
{
    /// <summary>
    /// Static, so one logger is shared by every bonus subclass and tagged with BonusBase rather
    /// than the concrete type.
    /// </summary>
    protected static readonly ILog logger = LoggerFactory.getLogger(typeof(BonusBase));

    [SerializeField] protected CustomAudioClip soundtrack;
    [SerializeField] protected string totalPicksTeleprompterMessage;
    [SerializeField] protected string[] bonusTeleprompterSpecifcMessages;
    [SerializeField] protected string[] teleprompterMessages;

    /// <summary>
    /// Unique Bonus Prize. If bonus has multiple prizes should corresponds to
    /// the starting prize accumulated by applicable winout roundId-wide.
    /// </summary>
    public int prize;

    /// <summary>
    /// Define if this bonus uses a camera transition (blur, branding,etc...)
    /// </summary>
    public virtual bool HasCameraTransition => true;
    /// <summary>
    /// Getter-only with no body, so it reads false unless a subclass overrides it.
    /// </summary>
    public virtual bool useVolumeControl { get; }

    public event Action OnBonusStartedEvent;
    public event Action<bool> OnBonusEndedEvent;

    public event Action OnTransitionInStartEvent;
    public event Action OnTransitionInEndEvent;

    public event Action OnTransitionOutStartEvent;
    public event Action OnTransitionOutEndEvent;

    /// <summary>
    /// Announcer message lines
    /// </summary>
    public event Action<string> OnTeleprompterMessageRequested;

    /// <summary>
    /// Called by controller. This method ensures all required references "prepare" the bonus to be played.
    /// </summary>
    public abstract void Setup();

    protected void InvokeOnTransitionInStartEvent()
    {
        logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "InvokeOnTransitionInStartEvent");
        OnTransitionInStartEvent?.Invoke();
    }

    protected void InvokeOnTransitionInEndEvent()
    {
        logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "InvokeOnTransitionInEndEvent");
        OnTransitionInEndEvent?.Invoke();
    }

    protected void InvokeOnTransitionOutStartEvent()
    {
        logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "InvokeOnTransitionOutStartEvent");
        OnTransitionOutStartEvent?.Invoke();
    }

    protected void InvokeOnTransitionOutEndEvent()
    {
        logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "InvokeOnTransitionOutEndEvent");
        OnTransitionOutEndEvent?.Invoke();
    }

    protected void InvokeOnBonusStartedEvent()
    {
        logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "InvokeOnBonusStartedEvent");
        OnBonusStartedEvent?.Invoke();
    }

    /// <summary>
    /// The flag is passed unchanged to listeners and defaults to true when the bonus does not say
    /// otherwise.
    /// </summary>
    protected void InvokeOnBonusEndedEvent(bool addToWinOutputs = true)
    {
        logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "InvokeOnBonusEndedEvent");
        OnBonusEndedEvent?.Invoke(addToWinOutputs);
    }

    protected void InvokeOnTeleprompterMessageRequested()
    {
        // Requires at least one message. Range's int upper bound is exclusive, so every index from
        // 0 to Length-1 can be picked.
        int totalMessages = teleprompterMessages.Length;
        int randomIndex = UnityEngine.Random.Range(0, totalMessages);
        string message = teleprompterMessages[randomIndex];
        OnTeleprompterMessageRequested?.Invoke(message);
    }

    public string[] GetTeleprompterMessages()
    {
        // Returns a copy, so callers cannot change the serialized array.
        return (string[])teleprompterMessages.Clone();
    }

    protected virtual void Start()
    {
        // Start needs the controller singleton to exist. The matching unsubscribe is in OnDestroy.
        Singleton<AbstractGameController>.Instance.OnBonusEndEvent += CleanupOnOnBonusEnd;
    }

    protected virtual void OnDestroy()
    {
        // The controller may already be gone during teardown, so unsubscribe only if it is still
        // there.
        Singleton<AbstractGameController>.IfInstanceNotNull(gameController =>
        {
            gameController.OnBonusEndEvent -= CleanupOnOnBonusEnd;
        });
    }

    private void CleanupOnOnBonusEnd(BonusBase bonus)
    {
        // Stops a pending input wait so it does not keep running after the bonus ends.
        if (waitForInputActiveRoutine != null)
        {
            StopCoroutine(waitForInputActiveRoutine);
        }
    }

    protected IEnumerator waitForInputActiveRoutine;

    /// <summary>
    /// Optional method used to reset visual components of the bonus (slots, popups,etc...) when the bonus is about to start.
    /// </summary>
    public virtual void ResetVisuals() { }

    /// <summary>
    /// Method called after the StartBonus and before the bonus is visible (after camera transition)
    /// </summary>
    public virtual void AdvanceBonus() { }

    /// <summary>
    /// Invoked after the camera transition has reached it's end. We can consider this state as the game bonus state.
    /// </summary>
    /// <param name="prize"></param>
    public virtual void StartBonus(int prize)
    {
        this.prize = prize;
        logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Setting bonus prize as " + prize);
    }

    /// <summary>
    /// Executes the same callback used by the autoplay only if hacks are enabled
    /// This method is intended to be used for "hacks only" scenarios where you want to skip manual player input
    /// when hacks are enabled to not trigger hacks on certain states of the game.
    /// (Ex. The rollup that results from pick all mode)
    /// </summary>
    /// <param name="callback"></param>
    protected void ExecuteAutoplayCallback(Action callback)
    {
        // Without hacks enabled this does nothing and the callback never runs.
        if (GameTerminal.Instance.isHacksEnabled)
        {
            Singleton<AutoplayTerminal>.Instance.ExecuteAutoplayCallback(callback);
        }
    }

    /// <summary>
    /// Use this method to force the start bonus call with the input value multiplied by 100
    /// </summary>
    /// <param name="prize"></param>
    protected void StartBonusEditor(float prize)
    {
        logger.DEBUG(LogCategory.GAME_FEATURE, $"Started bonus using float value. Casting {prize} -> {(int)(prize * 100)}");
        // The float is scaled by 100 and the cast drops any fraction, e.g. 2.5 becomes 250.
        StartBonus((int)(prize * 100));
    }

    /// <summary>
    /// Optional. Used to allow differentiation of the default soundtrack when a Bonus prerequisite has not been met.
    /// </summary>
    public virtual void PlaySoundTrack()
    {
        Singleton<SoundManager>.Instance.PlayTrack(soundtrack);
    }
}
