using System;

/// <summary>
/// A named group of settings of one type, e.g. the "Grid" timings.
/// </summary>
[Serializable]
public class SettingGroupBase<T>
{
    public string name;
    public SettingBase<T>[] settings = new SettingBase<T>[0];

    /// <summary>
    /// Null when the group has no setting of that name.
    /// </summary>
    public SettingBase<T> GetSetting(string settingName)
    {
        return Array.Find(settings, s => s != null && s.name == settingName);
    }
}
