/*
 * Tracks a module's objectives, built in Awake from objectiveNames in the same order so indices
 * match. Completing an objective by index or persistent key marks it once, may report it, and
 * fires OnObjectiveCompleted. When the rounded percentage reaches 100, the completion block runs.
 * With notify, it logs, sends the complete_module metric, and marks the module complete; either
 * way it then sets fullyComplete and raises OnFullyComplete. The static Instance is the last
 * Awake'd component and is cleared on destroy.
 */
using UnityEngine;
using BrabeMex.Startup;

public class VXRLModuleCompletion : MonoBehaviour
{
    [System.Serializable]
    public class ModuleObjective
    {
        public string objective;
        public bool IsComplete { get; private set; }

        public ModuleObjective(string objective)
        {
            this.objective = objective;
        }

        public void CompleteObjective(bool notify)
        {
            // Repeat completions are ignored, so reporting happens at most once per objective.
            if (IsComplete)
                return;
            IsComplete = true;

            // Without notify the objective is marked silently, with no lab report entry or online
            // reporting.
            if (!notify)
                return;

            LabReport.Instance.AddWithTimeStamp(objective + " has been COMPLETED");
            // Online reporting (Abxr and, when initialized, Portico) happens only when the app may
            // connect to the internet.
            if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
            {
                Abxr.EventObjectiveComplete(objective);
                if(GarbeNix.Portico.IsInitialized)
                    GarbeNix.Reporting.PorticoReporting.Send(
                GarbeNix.Reporting.Statements.Statement
                    .CreateAction(
                        GarbeNix.Reporting.PorticoReporting.Module,
                        GarbeNix.Reporting.Statements.VerbExtensions.ToObject(GarbeNix.Reporting.Statements.Verb.Experienced),
                        objective
                    )
                );
              
            }
        }
    }

    public string[] objectiveNames;
    private ModuleObjective[] objectives;
    private bool fullyComplete;

    PersistentModuleObjectivesLinker persistentLinker;

    public System.Action OnObjectiveCompleted;
    public System.Action OnFullyComplete;
    public static VXRLModuleCompletion Instance;

    void Awake()
    {
        Instance = this;
        persistentLinker = GetComponent<PersistentModuleObjectivesLinker>();
        // Rebuilding here discards any completion state held by a previous objectives array.
        objectives = new ModuleObjective[objectiveNames.Length];
        for (var i = 0; i < objectiveNames.Length; i++)
            objectives[i] = new ModuleObjective(objectiveNames[i]);
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public static ModuleObjective[] GetObjectives()
    {
        return Instance ? Instance.objectives : System.Array.Empty<ModuleObjective>();
    }

    public static void CompletePersistentObjective(string key)
    {
        // The key must map to an index through the linker on the same GameObject. Only then is the
        // objective completed with notify and the key recorded with PersistentModuleObjectives.
        if (!string.IsNullOrEmpty(key) &&
            Instance &&
            Instance.persistentLinker &&
            Instance.persistentLinker.TryGetIndex(key, out var index))
        {
            Instance.CompleteObjectiveInternal(index, true);

            if (PersistentModuleObjectives.Instance)
                PersistentModuleObjectives.Instance.AddPersistentObjective(key);
        }
    }

    public static void CompleteObjective(int i)
    {
        if (Instance)
            Instance.CompleteObjectiveInternal(i, true);
    }

    public static void CompleteObjectiveWithoutNotify(int i)
    {
        if (Instance)
            Instance.CompleteObjectiveInternal(i, false);
    }

    private void CompleteObjectiveInternal(int i, bool notify)
    {
        // Out-of-range indices are logged and ignored, so no event fires for them.
        if (i < 0 || i >= objectives.Length)
        {
            Debug.LogError($"Index {i} is out of range for objectives array.");
            return;
        }

        objectives[i].CompleteObjective(notify);
        // This fires even when the objective was already complete.
        OnObjectiveCompleted?.Invoke();

        // The check uses the rounded percentage; for example, 2 of 3 complete gives 67 and does
        // not enter this block.
        if (AmountComplete() == 100)
        {
            if (fullyComplete)
                return;

            // Returning here leaves fullyComplete false, so a later completion call can still run
            // the completion block once a current module exists.
            if (!VXRLDownloadState.Instance || VXRLDownloadState.Instance.CurrentModule == null)
                return;

            // A silent completion still sets fullyComplete and raises OnFullyComplete, but sends
            // no report or assignment update.
            if (notify)
            {
                var module = VXRLDownloadState.Instance.CurrentModule;

                LabReport.Instance.AddWithTimeStamp("Module " + module.ModuleName + " has been marked as COMPLETE");
                SerializableDictionary<string, object> eventData = new() {
                    { "moduleID", module.ModuleID }
                };
                VXRLInternalMetricsTracker.Send("complete_module", eventData);

                if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
                {
                    LabReport.Instance.EndAbxr(Abxr.EventStatus.COMPLETED, 100);
                    if(GarbeNix.Portico.IsInitialized)
                        GarbeNix.Reporting.PorticoReporting.SendCompletion(true,true);
                }

                NexusAssignmentManager.MarkModuleComplete(VXRLDownloadState.Instance.CurrentModule.ModuleID);
            }

            fullyComplete = true;
            OnFullyComplete?.Invoke();
        }
    }

    public bool AreNoneToComplete()
    {
        return (objectiveNames == null || objectiveNames.Length == 0);
    }

    public int AmountComplete()
    {
        // This is so that it can run outside of game mode
        if (AreNoneToComplete())
            return 100;

        // Calling Awake here builds the array when the component is used outside play mode; it
        // also reassigns Instance.
        if (objectives == null || objectives.Length == 0)
            Awake();

        var complete = 0;
        foreach (var obj in objectives)
            if (obj.IsComplete)
                complete++;

        return Mathf.RoundToInt(((float)complete / objectives.Length) * 100);
    }

    public bool TryGetObjectiveIndexWithTitle(string objectiveName, out int index)
    {
        index = -1;
        // "objectiveName" needs to be set
        if (string.IsNullOrEmpty(objectiveName))
            return false;

        if (objectives == null || objectives.Length == 0)
            return false;

        // Search for an objective with a matching name in the objectives array
        for (int i = 0; i < objectives.Length; i++)
        {
            // Matching ignores case, and the first match wins when names repeat.
            if (string.Equals(objectives[i].objective, objectiveName, System.StringComparison.OrdinalIgnoreCase))
            {
                index = i; // Set the found index
                return true; // Return success
            }
        }

        // Return failure if no objective matched the provided name
        return false;
    }
}
