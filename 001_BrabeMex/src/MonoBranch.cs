/*
 * Picks the first option whose flag matches its expected value, activates that option's branch
 * object and raises its onBranch event, and deactivates the branch of every other option. Branch
 * runs on enable when branchOnEnable is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MonoBranch : MonoBehaviour
{
    [System.Serializable]
    public struct BranchOption
    {
        public MonoFlag flag;
        public bool expectedValue;
        public GameObject branch;
        public UnityEvent onBranch;
    }

    public List<BranchOption> branchOptions = new List<BranchOption>();
    public bool branchOnEnable = true;

    void OnEnable()
    {
        if (branchOnEnable) { Branch(); }
    }

    public void Branch()
    {
        // Once a match is found, later options are switched off without reading their flags, so at
        // most one branch ends active. Example: flags A false, B true, C true, all expecting true,
        // leaves only B on.
        bool anyElseBranch = false;
        foreach (var option in branchOptions)
        {
            if (anyElseBranch)
            {
                if(option.branch != null) { option.branch.SetActive(false); }
                continue;
            }

            if (option.flag.Get() == option.expectedValue)
            {
                if (option.branch != null) { option.branch.SetActive(true); }
                option.onBranch?.Invoke();
                anyElseBranch = true;
            }
            else
            {
                if (option.branch != null) { option.branch.SetActive(false); }
            }
        }
    }
}
