using UnityEngine;

/// <summary>
/// The data assets a game's controller reads its timings and settings from.
/// </summary>
[CreateAssetMenu(fileName = "GlobalDataSettings", menuName = "Data/Global Data Settings")]
public class GlobalDataSettings : ScriptableObject
{
    [SerializeField] private TimingData[] timingDatas = new TimingData[0];
    [SerializeField] private SettingsDataAsset[] settingsDatas = new SettingsDataAsset[0];

    public TimingData[] TimingDatas => timingDatas;
    public SettingsDataAsset[] SettingsDatas => settingsDatas;

    /// <summary>
    /// Applies the saved values of every settings asset.
    /// </summary>
    public void UpdateSettings()
    {
        foreach (SettingsDataAsset settingsData in settingsDatas)
        {
            settingsData?.LoadAndUpdateData();
        }
    }
}
