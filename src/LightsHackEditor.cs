/*
 * Panel that edits the cabinet light settings of CabinetLightManager.Instance live. Each slider
 * writes its value straight into the settings object and updates its own label. The simulator
 * toggle and RGB pattern dropdown also save the settings, while slider changes are saved only when
 * OnSubmit is called. When the tab becomes active, the controls are loaded from the current
 * settings.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LightsHackEditor : MonoBehaviour
{
    [SerializeField] private Slider brightnessSlider;
    [SerializeField] private TMP_Text brightnessValue;
    [SerializeField] private Slider constrastSlider;
    [SerializeField] private TMP_Text contrastValue;
    [SerializeField] private Slider contranstPivotSlider;
    [SerializeField] private TMP_Text contranstPivotValue;
    [SerializeField] private Slider hueSlider;
    [SerializeField] private TMP_Text hueValue;
    [SerializeField] private TMP_Dropdown rgbDropdown;
    [SerializeField] private Toggle affectsSimulatorToggle;

    private BezelLightsSettings bezelLightSettings => CabinetLightManager.Instance.settings;
    /// <summary>
    /// The instance is checked first because bezelLightSettings dereferences it; with no manager or
    /// no settings object the controls still move and the labels still update, but nothing is
    /// stored.
    /// </summary>
    private bool isLightAvailable => CabinetLightManager.Instance != null && bezelLightSettings != null;

    private void Awake()
    {
        brightnessSlider.onValueChanged.AddListener(OnBrightnessSliderValueChanged);
        constrastSlider.onValueChanged.AddListener(OnContrastSliderValueChanged);
        contranstPivotSlider.onValueChanged.AddListener(OnContrastPivotSliderValueChanged);
        hueSlider.onValueChanged.AddListener(OnHueSliderValueChanged);
        affectsSimulatorToggle.onValueChanged.AddListener(OnAffectsSimulatorToggleValueChanged);
        rgbDropdown.onValueChanged.AddListener(OnRGBPatternDropdownValueChanged);
    }

    private void OnHueSliderValueChanged(float newValue)
    {
        // Hue is shown to three decimals and the other sliders to two, so 0.12345 displays as
        // 0.123 here and as 0.12 elsewhere.
        hueValue.text = string.Format("{0:0.###}", newValue);
        if (isLightAvailable)
        {
            bezelLightSettings.Hue = newValue;
        }
    }

    private void OnAffectsSimulatorToggleValueChanged(bool newValue)
    {
        if (isLightAvailable)
        {
            bezelLightSettings.ApplyModificationsToSimulator = newValue;
        }
        OnSubmit();
    }

    private void OnBrightnessSliderValueChanged(float newValue)
    {
        brightnessValue.text = string.Format("{0:0.##}", newValue);
        if (isLightAvailable)
        {
            bezelLightSettings.Brightness = newValue;
        }
    }

    private void OnContrastSliderValueChanged(float newValue)
    {
        contrastValue.text = string.Format("{0:0.##}", newValue);
        if (isLightAvailable)
        {
            bezelLightSettings.Contrast = newValue;
        }
    }

    private void OnContrastPivotSliderValueChanged(float newValue)
    {
        contranstPivotValue.text = string.Format("{0:0.##}", newValue);
        if (isLightAvailable)
        {
            bezelLightSettings.ContrastPivot = newValue;
        }
    }

    private void OnRGBPatternDropdownValueChanged(int newValue)
    {
        if (isLightAvailable)
        {
            bezelLightSettings.RgbPattern = (ERGBPattern)newValue;
        }
        OnSubmit();
    }

    public void OnSubmit()
    {
        if (isLightAvailable)
        {
            CabinetLightManager.Instance.SaveSettings();
        }
    }

    public void OnTabWindowChanged(bool active)
    {
        if (isLightAvailable && active)
        {
            // Assigning these values fires the same onValueChanged handlers as user input whenever
            // the value differs, so the toggle and dropdown handlers also call OnSubmit and save
            // the settings that were just loaded.
            brightnessSlider.value = bezelLightSettings.Brightness;
            constrastSlider.value = bezelLightSettings.Contrast;
            contranstPivotSlider.value = bezelLightSettings.ContrastPivot;
            hueSlider.value = bezelLightSettings.Hue;
            affectsSimulatorToggle.isOn = bezelLightSettings.ApplyModificationsToSimulator;
            rgbDropdown.value = (int)bezelLightSettings.RgbPattern;
        }
    }
}
