using UnityEngine;

/// <summary>
/// A SettingsData kept in an asset, whose values a saved file under Settings/ may replace.
/// </summary>
[CreateAssetMenu(fileName = "SettingsData", menuName = "Data/Settings Data")]
public class SettingsDataAsset : SavableScriptableObjectData<SettingsData>
{
    [SerializeField] private SettingsData data;

    public SettingsData Data => data;

    protected override string folderPath => "Settings";

    protected override string fileName => name + ".json";

    public override void UpdateData(SettingsData newData)
    {
        data = newData;
    }

    protected override void PrepareDataForSaving(ref SettingsData newData)
    {
        newData = data;
    }
}
