/*
 * Attaches a configured object to a named bone of the agent's avatar once the agent is ready. A
 * coroutine started in Start waits for the agent's initialized flag plus two seconds, then finds
 * the direct child named Avatar and searches its whole subtree for the bone. On success the object
 * gets the configured local pose under that bone; if either lookup fails, it logs an error and
 * leaves the object in place.
 */
using System.Collections;
using UnityEngine;
using BRATAREL;

[RequireComponent(typeof(Agent))]
public class ReparentObjectUnderAI : MonoBehaviour
{
    [SerializeField]
    private string targetBoneNameToParentUnder;

    [SerializeField]
    private GameObject childObject;

    [SerializeField]
    private Vector3 childLocalPosition;
    [SerializeField]
    private Vector3 childLocalScale = Vector3.one;
    
    [SerializeField]
    private Vector3 childLocalRotation;

    private Agent agent;
    private Transform targetBone;

    void Start()
    {
        Debug.LogWarning("REPARENT_START");
        agent = GetComponent<Agent>();

        Debug.LogWarning($"REPARENT_AGENT = {agent}");
        StartCoroutine(InitializationRoutine());
    }

    private IEnumerator InitializationRoutine()
    {
        Debug.LogWarning("REPARENT_ROUTINE");
        // Wait until the agent initializes itself
        yield return new WaitUntil(() => agent.IsInitialized);
        yield return new WaitForSeconds(2f);

        Debug.LogWarning($"REPARENT_INITIALIZED = {agent.IsInitialized}");
        Transform avatar = GetAvatarChild(transform);
        
        if (avatar == null)
        {
            Debug.LogError("[ReparentObjectUnderAI] No first-level child named 'Avatar' found.");
            yield break;
        }

        // If the name occurs more than once, the depth-first search returns the one reached first,
        // checking each child's subtree before its next sibling.
        targetBone = FindChildRecursive(avatar, targetBoneNameToParentUnder);

        if (targetBone == null)
        {
            Debug.LogError($"[ReparentObjectUnderAI] Could not find bone '{targetBoneNameToParentUnder}' under Avatar.");
        }
        else
        {
            // Reparenting keeps the world pose, so the three local values below must be set after
            // it to take effect.
            childObject.transform.parent = targetBone;
            childObject.transform.localPosition = childLocalPosition;
            childObject.transform.localRotation    = Quaternion.Euler(childLocalRotation);
            childObject.transform.localScale       = childLocalScale;
        }
    }

    private Transform GetAvatarChild(Transform root)
    {
        foreach (Transform child in root)
        {
            if (child.name == "Avatar")
                return child;
        }

        return null;
    }

    private Transform FindChildRecursive(Transform parent, string targetName)
    {
        foreach (Transform child in parent)
        {
            if (child.name == targetName)
                return child;

            Transform found = FindChildRecursive(child, targetName);

            if (found != null)
                return found;
        }

        return null;
    }
}
