/*
 * Asset holding named audio clips that serves them by index, by name or at random, and exchanges
 * each clip's settings with a file whose folder and name it gives to its base class. UpdateData
 * pushes loaded settings onto clips by matching names and resets their cooldowns.
 * PrepareDataForSaving collects every non-null clip's current settings for writing. Name lookups
 * use a dictionary built on first use.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CustomAudioClipCollection", menuName = "Data/References/Custom Audio Clip Collection")]
public class CustomAudioClipCollection : SavableScriptableObjectData<CustomAudioClipSettingsCollection>
{
    [SerializeField]
    private CustomAudioClip[] customAudioClips;
    public CustomAudioClip[] CustomAudioClips { get { return customAudioClips; } }

    /// <summary>
    /// Built lazily by GetClip(string) and not rebuilt while it is non-empty, so later changes to
    /// the array are not seen by name lookups.
    /// </summary>
    private Dictionary<string, CustomAudioClip> customAudioClipsDict;
    protected override string folderPath => "Audio";

    protected override string fileName => "_AudioSettings.json";

    /// <summary>
    /// Clamps at both ends, unlike AudioClipCollection.GetClip: with 3 clips, 7 gives clip 2 and -1
    /// gives clip 0.
    /// </summary>
    public CustomAudioClip GetClip(int index)
    {
        if (customAudioClips.Length == 0)
            return null;

        return customAudioClips[Mathf.Clamp(index, 0, customAudioClips.Length - 1)];
    }

    public CustomAudioClip GetClip(string name)
    {
        // An empty dictionary is rebuilt on every call, which is the case when all entries are
        // null; two clips with the same name make Dictionary.Add throw.
        if (customAudioClipsDict == null || customAudioClipsDict.Count == 0)
        {
            customAudioClipsDict = new Dictionary<string, CustomAudioClip>(customAudioClips.Length);
            for (int i = 0; i < customAudioClips.Length; i++)
            {
                if (customAudioClips[i] == null)
                    continue;
                customAudioClipsDict.Add(customAudioClips[i].name, customAudioClips[i]);
            }
        }

        if (customAudioClipsDict.TryGetValue(name, out CustomAudioClip clip))
            return clip;

        return null;
    }

    public CustomAudioClip GetRandomClip()
    {
        if (customAudioClips.Length == 0)
            return null;

        return customAudioClips[Random.Range(0, customAudioClips.Length)];
    }

    public int GetLenght()
    {
        return customAudioClips.Length;
    }

    public void OnApplicationEnteredPlayMode()
    {
    }

    public void OnApplicationExitPlayMode()
    {
    }

    /// <summary>
    /// Clips with no matching entry keep their current settings but still have their cooldown
    /// reset; when several entries share a clip's name, SetSettings runs for each of them in array
    /// order.
    /// </summary>
    public override void UpdateData(CustomAudioClipSettingsCollection settingsCollection)
    {
        for (int i = 0; i < customAudioClips.Length; i++)
        {
            CustomAudioClip customAudioClip = customAudioClips[i];
            if (customAudioClip == null)
            {
                logger.PLAYER_WARNING(GameLogCategory.INFRA, "A CustomAudioClip reference is null, please fix or remove it.");
                continue;
            }

            customAudioClip.ResetCoolDown();
            for (int j = 0; j < settingsCollection.settings.Length; j++)
            {
                CustomAudioClipSettings data = settingsCollection.settings[j];
                if (customAudioClip.name == data.name)
                    customAudioClip.SetSettings(data);
            }
        }
    }

    /// <summary>
    /// Writes one settings entry per non-null clip, in array order, replacing the previous settings array.
    /// </summary>
    protected override void PrepareDataForSaving(ref CustomAudioClipSettingsCollection newData)
    {
        List<CustomAudioClipSettings> settings = new List<CustomAudioClipSettings>(customAudioClips.Length);
        for (int i = 0; i < customAudioClips.Length; i++)
        {
            if (customAudioClips[i] == null)
                continue;
            settings.Add(customAudioClips[i].GetSettings());
        }
        newData.settings = settings.ToArray();
    }
}
