/*
 * A singleton holding objective keys in a set, so duplicates collapse. Keys stay until cleared,
 * and Sync passes each one to a linker, which marks the matching objective complete without
 * notification.
 */
using System.Collections.Generic;
using UnityEngine;

public class PersistentModuleObjectives : MonoBehaviour
{
    public static PersistentModuleObjectives Instance;
    readonly HashSet<string> registeredPersistentObjectives = new HashSet<string>();
    private void Awake()
    {
        // The first instance wins; a later copy destroys its whole GameObject, not just this
        // component.
        if (!Instance)
        {
            Instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    public void AddPersistentObjective(string key)
    {
        registeredPersistentObjectives.Add(key);
    }
    public void ClearPersistentObjectives()
    {
        registeredPersistentObjectives.Clear();
    }
    public void Sync(PersistentModuleObjectivesLinker linker)
    {
        foreach(var persistentObjective in registeredPersistentObjectives)
        {
            linker.SetPersistentObjectiveWithoutNotify(persistentObjective);
        }
    }
}
