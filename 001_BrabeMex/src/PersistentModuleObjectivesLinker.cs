/*
 * Maps a serialized list of objective keys to their positions, which serve as objective indices.
 * On entering a module, it asks the persistent objectives singleton to replay stored keys through
 * it, marking matching objectives complete without notification.
 */
using System.Collections.Generic;
using UnityEngine;

public class PersistentModuleObjectivesLinker : VXRLCallbacks
{
    [SerializeField] string[] persistentKeys;

    readonly Dictionary<string, int> persistentKeyDict = new Dictionary<string, int>();

    void Awake()
    {
        // If a key appears twice, its later index overwrites the earlier one.
        for (int i = 0; i < persistentKeys.Length; i++)
        {
            persistentKeyDict[persistentKeys[i]] = i;
        }
    }
    public bool TryGetIndex(string key, out int index)
    {
        // Empty or null keys report false with an index of -1.
        index = -1;

        if (string.IsNullOrEmpty(key))
        {
            return false;
        }

        return persistentKeyDict.TryGetValue(key, out index);
    }
    public override void OnModuleJoinedAndEntered(VXRLModuleInfo moduleID)
    {
        if (PersistentModuleObjectives.Instance)
        {
            PersistentModuleObjectives.Instance.Sync(this);
        }
    }

    /// <summary>
    /// Keys that are empty or not in this scene's list are ignored, so stored keys from other
    /// modules do nothing here.
    /// </summary>
    public void SetPersistentObjectiveWithoutNotify(string key)
    {
        if (!string.IsNullOrEmpty(key) && persistentKeyDict.ContainsKey(key))
        {
            VXRLModuleCompletion.CompleteObjectiveWithoutNotify(persistentKeyDict[key]);
        }
    }
}
