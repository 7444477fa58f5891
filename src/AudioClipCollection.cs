/*
 * Asset holding a fixed array of clips that hands one out at random or by index, returning null
 * when the array is empty; the implicit conversion lets a collection stand in for one random clip.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AudioClipCollection", menuName = "Data/References/Audio Clip Collection")]
public class AudioClipCollection : ScriptableObject
{
    [SerializeField]
    private CustomAudioClip[] audioClips;

    public CustomAudioClip RandomClip
    {
        get
        {
            if (audioClips.Length == 0)
                return null;

            // Random.Range with int bounds excludes the maximum, so each index from 0 to Length-1
            // can be picked.
            return audioClips[Random.Range(0, audioClips.Length)];
        }
    }

    public static implicit operator CustomAudioClip(AudioClipCollection collection) => collection != null ? collection.RandomClip : null;

    /// <summary>
    /// An index at or past the end gives null, while a negative index clamps to 0: with 3 clips, -2
    /// gives clip 0 and 3 gives null.
    /// </summary>
    public CustomAudioClip GetClip(int index)
    {
        if (index >= audioClips.Length)
            return null;

        if (audioClips.Length == 0)
            return null;

        return audioClips[Mathf.Clamp(index, 0, audioClips.Length - 1)];
    }

    public CustomAudioClip GetRandomClip()
    {
        if (audioClips.Length == 0)
            return null;

        return audioClips[Random.Range(0, audioClips.Length)];
    }

    public int GetLenght()
    {
        return audioClips.Length;
    }
}
