/*
 * Holds five serializable lists of named setting groups, one per value type; SettingsDataAsset
 * keeps this struct whole and saves it whole.
 */
using System;
using QuavoVia.Easing;
using UnityEngine;

/// <summary>
/// A game's tunable values, by type.
/// </summary>
[Serializable]
public struct SettingsData
{
    public SettingGroupListBase<float> floatSettingsData;
    public SettingGroupListBase<Color> colorSettingsData;
    public SettingGroupListBase<string> stringSettingsData;
    public SettingGroupListBase<Vector3> vector3SettingsData;
    public SettingGroupListBase<EaseStyle> easeStyleSettingsData;
}
