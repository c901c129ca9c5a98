/*
 * Gathers the MonoFlags on this object and its active children. Start shares them with a sibling
 * MonoCondition, and ResetFlags resets all of them.
 */
using System.Linq;
using UnityEngine;

public class MonoFlagGroup : MonoBehaviour
{
    private MonoFlag[] flags;
    private MonoCondition monoCondition;
    private MonoFlag myFlag;

    private void Awake()
    {
        flags = GetComponentsInChildren<MonoFlag>();
        myFlag = GetComponent<MonoFlag>();
    }

    private void Start()
    {
        // This runs in Start, after every Awake, so flags is already filled; ToList hands the
        // condition a new list rather than the array.
        monoCondition = GetComponent<MonoCondition>();
        if (monoCondition != null)
        {
            monoCondition.flags = flags.ToList();
        }
    }

    public void ResetFlags()
    {
        foreach (var flag in flags)
        {
            flag.ResetFlag();
        }
    }
}
