/*
 * Debug panel for driving the pattern-light hardware by hand or from a scripted list of cases.
 * Buttons cycle the pattern and colour indices with wraparound, and sliders set brightness and
 * speed. Apply sends the current four values to Cabinet.HAL.patternlights when it exists and
 * appends them to an on-screen log. The auto test copies the serialized case list, applies each
 * case in turn with a countdown, then hides the panel.
 */
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TestGoldfinger : MonoBehaviour
{
    /// <summary>
    /// Exclusive upper bounds for the cycled indices, giving patterns 0 to 9 and colours 0 to 6;
    /// these are cast directly to the enums.
    /// </summary>
    private const int MAX_PATTERNS = 10;
    private const int MAX_COLORS = 7;

    [Header("PATTERN")]
    [SerializeField]
    private Button patternPrevBtn;
    [SerializeField]
    private Button patternNextBtn;
    [SerializeField]
    private TMP_Text patternText;
    private IPatternLight.LightPattern lightPattern;
    private int currentPattern;

    [Header("COLOR")]
    [SerializeField]
    private Button colorPrevBtn;
    [SerializeField]
    private Button colorNextBtn;
    [SerializeField]
    private TMP_Text colorText;
    private IPatternLight.LightColor lightColor;
    private int currentColor;

    [Header("BRIGHTNESS")]
    [SerializeField]
    private Slider brightnessSlider;
    [SerializeField]
    private TMP_Text brightnessText;
    private IPatternLight.LightBrightness brightnessLevel;

    [Header("SPEED")]
    [SerializeField]
    private Slider speedSlider;
    [SerializeField]
    private TMP_Text speedText;
    private IPatternLight.LightSpeed speedLevel;

    [Header("COMMANDS")]
    [SerializeField]
    private Button applyBtn;
    [Header("MISC")]
    [SerializeField]
    private TMP_Text logText;
    private StringBuilder currentLog;

    [Header("AUTO TEST")]
    [SerializeField]
    private Button autoTestBtn;
    [SerializeField]
    private GameObject testPanel;
    [SerializeField]
    private TMP_Text timerText;
    [SerializeField]
    private TMP_Text testInfoText;
    [SerializeField]
    private Button cancelTestBtn;
    private System.Collections.IEnumerator testRoutine;

    [System.Serializable]
    public struct TestLightData
    {
        public IPatternLight.LightPattern pattern;
        public IPatternLight.LightColor color;
        public IPatternLight.LightSpeed speed;
        public IPatternLight.LightBrightness brightness;
        /// <summary>
        /// Seconds to hold this case. The countdown performs time + 1 one-second waits.
        /// </summary>
        public int time;
    }
    [SerializeField]
    private System.Collections.Generic.List<TestLightData> lightDataTests;

    private void Awake()
    {
        currentLog = new StringBuilder();

        patternPrevBtn.onClick.AddListener(() => OnChangePattern(-1));
        patternNextBtn.onClick.AddListener(() => OnChangePattern(1));
        colorPrevBtn.onClick.AddListener(() => OnChangeColor(-1));
        colorNextBtn.onClick.AddListener(() => OnChangeColor(1));
        brightnessSlider.onValueChanged.AddListener(OnChangeBrightness);
        speedSlider.onValueChanged.AddListener(OnChangeSpeed);
        applyBtn.onClick.AddListener(OnClickApply);

        // Stepping by 0 fills in the labels and enum fields at start. The slider assignments fire
        // onValueChanged only if the value actually changes.
        OnChangePattern(0);
        OnChangeColor(0);
        brightnessSlider.value = 1;
        speedSlider.value = 2;

        autoTestBtn.onClick.AddListener(OnClickAutoTest);
        cancelTestBtn.onClick.AddListener(OnClickCancelTest);
    }

    private void Start()
    {
        GameTerminal.Instance.ClearMultipleEventSystems();
    }

    private void OnChangePattern(int val)
    {
        // Wraps around: from 0 a step of -1 gives 9, and from 9 a step of +1 gives 0.
        currentPattern = ClampAndCycleBoundaries(currentPattern + val, 0, MAX_PATTERNS);        
        lightPattern = (IPatternLight.LightPattern)currentPattern;
        // The label shows only the first character of the enum name.
        patternText.text = "PATTERN: " + $"{lightPattern}".Substring(0, 1);
    }

    private void OnChangeColor(int val)
    {
        currentColor = ClampAndCycleBoundaries(currentColor + val, 0, MAX_COLORS);
        lightColor = (IPatternLight.LightColor)currentColor;
        colorText.text = $"COLOR: {lightColor}";
    }

    private void OnChangeBrightness(float val)
    {
        brightnessText.text = $"BRIGHTNESS: {val}";
        // The cast truncates the slider value, so 2.7 would become enum value 2.
        brightnessLevel = (IPatternLight.LightBrightness)val;
    }

    private void OnChangeSpeed(float val)
    {
        speedText.text = $"SPEED: {val}";
        speedLevel = (IPatternLight.LightSpeed)val;
    }

    private void OnClickApply()
    {
        // When no pattern-light device exists, the values are still logged.
        if(Cabinet.HAL.patternlights != null)
        {
            Cabinet.HAL.patternlights.pattern(lightPattern, lightColor, speedLevel, brightnessLevel);
        }
        currentLog.Append($"\nColor:{lightColor}, Bright:{brightnessLevel}, Speed:{speedLevel}, Mode:{$"{lightPattern}".Substring(0, 1)}");
        logText.text = currentLog.ToString();
    }

    //Solution to prevent hard cap values to be reset and default to -1, 1 on each button click
    private int ClampAndCycleBoundaries(int val, int min, int max)
    {
        // Out-of-range values wrap instead of clamping: a step of -1 from min lands on max - 1,
        // and a step of +1 from max - 1 lands on min.
        if (val < min)
        {
            val = max - 1;
        }
        else if (val >= max)
        {
            val = min;
        }
        return val;
    }

    private void OnClickAutoTest()
    {
        // Clears the log so it shows only the cases applied by this run.
        currentLog.Clear();
        testPanel.SetActive(true);
        
        testRoutine = TestRoutine();
        StartCoroutine(testRoutine);
    }

    private System.Collections.IEnumerator TestRoutine()
    {
        int count = lightDataTests.Count;
        int i = 1;
        // Works on a copy so that removing processed cases leaves the serialized list unchanged.
        System.Collections.Generic.List<TestLightData> lightsData = new(lightDataTests);

        while(lightsData.Count > 0)
        {
            // Writing the fields directly skips the UI handlers, so the labels and sliders keep
            // showing the manual selection.
            lightPattern = lightsData[0].pattern;
            lightColor = lightsData[0].color;
            speedLevel = lightsData[0].speed;
            brightnessLevel = lightsData[0].brightness;
            ShowTestInfo(i, count, lightsData[0]);

            OnClickApply();

            // Counts down from time to 0 inclusive, so a case with time 3 shows 3, 2, 1, 0 and
            // lasts about four seconds.
            for(int timer = lightsData[0].time; timer > -1; timer--)
            {
                timerText.text = $"Next in {timer}";
                yield return YieldInstructionUtility.RequestWaitForSeconds(1);
            }

            lightsData.RemoveAt(0);
            i++;
        }

        testInfoText.text = "TESTS COMPLETE";
        yield return YieldInstructionUtility.RequestWaitForSeconds(2);
        // After the final message, the routine hides the panel and stops itself.
        OnClickCancelTest();
    }

    private void OnClickCancelTest()
    {
        testPanel.SetActive(false);
        // Halts the case sequence where it is; no reset is sent to the lights.
        StopCoroutine(testRoutine);
    }

    private void ShowTestInfo(int i, int count, TestLightData lightsData)
    {
        testInfoText.text = 
            $"TEST CASE {i}/{count}\n\n" +
            $"Mode: {$"{lightsData.pattern}".Substring(0, 1)}\n" + 
            $"Color: {lightsData.color}\n" +
            $"Brightness: {lightsData.brightness}\n" +
            $"Speed: {lightsData.speed}\n";
    }
}
