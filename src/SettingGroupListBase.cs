using System;

/// <summary>
/// The groups of settings of one type in a SettingsData.
/// </summary>
[Serializable]
public class SettingGroupListBase<T>
{
    public SettingGroupBase<T>[] groups = new SettingGroupBase<T>[0];

    /// <summary>
    /// Null when there is no group of that name.
    /// </summary>
    public SettingGroupBase<T> GetSettingGroup(string groupName)
    {
        return Array.Find(groups, g => g != null && g.name == groupName);
    }
}
