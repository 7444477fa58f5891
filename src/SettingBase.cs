using System;

/// <summary>
/// One named, tunable value of a settings group; reads as its value, e.g. (float)setting.
/// </summary>
[Serializable]
public class SettingBase<T>
{
    public string name;
    public T value;

    public static implicit operator T(SettingBase<T> setting) => setting.value;
}
