/*
 * Pools AudioEditorListItem UI entries parented under spawnParent. Sound-effect entries are bound
 * to an AudioPoolObject and later found again by it, track entries carry only a name, and each
 * despawn calls PrepareToDespawn with the same delay it passes to Despawn.
 */
using QuavoVia.Pool;
using UnityEngine;

public class AudioListItemPoolManager : PoolManagerGeneric<AudioEditorListItem>
{
    [SerializeField] Transform spawnParent;

    const float despawnDelayLong = 0.5f;
    const float despawnDelayDefault = 0.1f;

    public void SpawAudioPoolObjectUIListItem(AudioPoolObject audioPoolObject)
    {
        AudioEditorListItem uiListItem = Spawn(Vector3.zero, Quaternion.identity, spawnParent);
        uiListItem?.SetObject(audioPoolObject, this);
    }

    public void DespawAudioPoolObjectUIListItem(AudioPoolObject audioPoolObject)
    {
        // Stops at the first entry bound to the object, so one entry is removed per call; if none
        // is found nothing happens.
        for (int i = 0; i < spawnedClonesList.Count; i++)
        {
            AudioEditorListItem item = spawnedClonesList[i];
            if (item.AudioPoolObject != null && item.AudioPoolObject == audioPoolObject)
            {
                item.PrepareToDespawn(despawnDelayLong);
                Despawn(item, despawnDelayLong);
                break;
            }
        }
    }

    public void DespawnAllItems()
    {
        // Loops over a snapshot so that every entry present at the start is handled, even if the
        // live list changes.
        var copies = new System.Collections.Generic.List<AudioEditorListItem>(spawnedClonesList);

        for (int i = 0; i < copies.Count; i++)
        {
            AudioEditorListItem item = copies[i];
            item.PrepareToDespawn(0);
            Despawn(item, 0);
        }
    }

    public AudioEditorListItem SpawTrack(string name)
    {
        AudioEditorListItem uiListItem = Spawn(Vector3.zero, Quaternion.identity, spawnParent);

        uiListItem?.SetTrackObject(name);

        return uiListItem;
    }

    public void DespawTrack(AudioEditorListItem item)
    {
        item.PrepareToDespawn(0);
        Despawn(item, 0);
    }
}
