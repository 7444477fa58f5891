using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A ScriptableObject whose tunable values are kept in a JSON file of type T under
/// persistentDataPath/folderPath/fileName: LoadAndUpdateData reads the file and hands it to
/// UpdateData; PrepareDataForSaving fills a T with the values to keep.
/// </summary>
public abstract class SavableScriptableObjectData<T> : ScriptableObject where T : struct
{
    protected static readonly com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger(typeof(SavableScriptableObjectData<T>));

    protected abstract string folderPath { get; }

    protected abstract string fileName { get; }

    protected string FilePath => Path.Combine(Application.persistentDataPath, folderPath, fileName);

    public abstract void UpdateData(T newData);

    protected abstract void PrepareDataForSaving(ref T newData);

    /// <summary>
    /// A missing or unreadable file leaves the current values as they are.
    /// </summary>
    public void LoadAndUpdateData()
    {
        string path = FilePath;
        if (!File.Exists(path))
        {
            return;
        }

        try
        {
            UpdateData(JsonConvert.DeserializeObject<T>(File.ReadAllText(path)));
        }
        catch (Exception e)
        {
            logger.PLAYER_ERROR(GameLogCategory.INFRA, "Could not load " + path, e.Message);
        }
    }
}
