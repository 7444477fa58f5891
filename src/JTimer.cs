using System;

/// <summary>
/// A countdown advanced by hand: SetTimer sets the time, Start runs it, and each Update takes the
/// elapsed time off. On reaching zero it stops and raises OnFinish once.
/// </summary>
public class JTimer
{
    private float duration;
    private float remaining;
    private bool running;

    public event Action OnFinish;

    public void SetTimer(float seconds)
    {
        duration = seconds;
        remaining = seconds;
    }

    public void Start()
    {
        remaining = duration;
        running = true;
    }

    public void Update(float deltaTime)
    {
        if (!running)
        {
            return;
        }

        remaining -= deltaTime;
        if (remaining <= 0f)
        {
            running = false;
            OnFinish?.Invoke();
        }
    }
}
