/*
 * Debug speed control that drives Time.timeScale through a fixed table of steps, where positive
 * entries are multipliers and an entry of -n means 1/n speed. Buttons move an index through the
 * table, clamped at both ends, or jump straight to either end. Pause sets the scale to 0 and
 * resets the index to the 1x step, so the next speed change starts from normal speed.
 */
using UnityEngine;
using UnityEngine.UI;
using com.telbeno.common.log;

public class HackTimeController : MonoBehaviour
{
    protected static readonly ILog logger = LoggerFactory.getLogger(typeof(HackTimeController));

    [SerializeField] private Text speedDisplay;
    float speed = 1;
    int[] speedSteps = { -28, -14, -7, -4, -2, 1, 2, 4, 7, 14, 28 };
    int stepDefault = 5;
    int stepIndex = 5;

    GameTerminal gameTerminal => GameTerminal.Instance;
    AbstractGameController gameController => Singleton<AbstractGameController>.Instance;

    public void OnPlayButton()
    {
        SetSpeedByStep(stepDefault);
    }

    public void OnPauseButton()
    {
        SetSpeedByStep(null);
    }

    public void OnSkipFrameButton()
    {
        // Plays at 1x, then queues the pause through two nested InvokeAfterFrame calls, so it
        // happens after two frame deferrals rather than one.
        OnPlayButton();
        InvokeAlternatives.InvokeAfterFrame(this, () =>
        {
            InvokeAlternatives.InvokeAfterFrame(this, () =>
            {
                OnPauseButton();
            });
        });
        logger.PLAYER_INFO(GameLogCategory.HACKS, "Speed Control. Frame Skipped >|");
    }

    public void OnReduceSpeedButton()
    {
        // After a pause the index is back at 5, so reducing gives index 4, which holds -2, meaning
        // half speed.
        stepIndex--;
        if (stepIndex < 0)
        {
            stepIndex = 0;
        }

        SetSpeedByStep(stepIndex);
    }

    public void OnIncreaseSpeedButton()
    {
        stepIndex++;
        if (stepIndex > speedSteps.Length - 1)
        {
            stepIndex = speedSteps.Length - 1;
        }

        SetSpeedByStep(stepIndex);
    }

    public void OnMinSpeedButton()
    {
        SetSpeedByStep(0);
    }

    public void OnMaxSpeedButton()
    {
        SetSpeedByStep(speedSteps.Length - 1);
    }

    private void SetSpeedByStep(int? step)
    {
        if (step == null)
        {
            speed = 0;
            stepIndex = stepDefault;
            SetSpeedDisplay("0x");
        }
        else if (GetStep(step) == 1)
        {
            speed = 1;
            stepIndex = step.Value;
            SetSpeedDisplay("1x");
        }
        else if (GetStep(step) > 1)
        {
            speed = GetStep(step);
            stepIndex = step.Value;
            SetSpeedDisplay(speed + "x");
        }
        else
        {
            // Example: step 3 holds -4, so speed becomes 1f / 4 = 0.25 and the label reads 1/4x.
            speed = 1f / (-GetStep(step));
            stepIndex = step.Value;
            SetSpeedDisplay("1/" + (-GetStep(step)) + "x");
        }

        Time.timeScale = speed;
    }

    private int GetStep(int? step)
    {
        return speedSteps[step.Value];
    }

    private void SetSpeedDisplay(string value)
    {
        speedDisplay.text = value;
        logger.PLAYER_INFO(GameLogCategory.HACKS, "Speed Control. Application speed set to " + value);
    }
}
