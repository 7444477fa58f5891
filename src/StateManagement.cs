using UnityEngine;

/// <summary>
/// The reels' state for the main game: the last state set and how many reels have landed since
/// ClearStopReel. Instance is the last one awakened.
/// </summary>
public class StateManagement : MonoBehaviour
{
    public static StateManagement Instance { get; private set; }

    protected GameStateMy currentState = GameStateMy.IDLE;
    protected int stoppedReels;

    protected virtual void Awake()
    {
        Instance = this;
    }

    public void ChangeState(GameStateMy state)
    {
        currentState = state;
    }

    /// <summary>
    /// Each reel calls this once it has landed.
    /// </summary>
    public void SetStopReel()
    {
        stoppedReels++;
    }

    public void ClearStopReel()
    {
        stoppedReels = 0;
    }
}
