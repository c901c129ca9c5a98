/*
 * During Awake, moves each listed transform under a bone found by path below rigRoot, then sets
 * its local position and rotation from the given offsets.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParentObjectsToBones : MonoBehaviour
{
    [SerializeField] private Transform rigRoot;

    /// <summary>
    /// When true, Awake returns before reparenting anything.
    /// </summary>
    [SerializeField] private bool ignore = false;

    public List<ParentHelper> alsoParentThese = new List<ParentHelper>();

    private void Awake()
    {
        if (ignore)
            return;

        foreach (ParentHelper helper in alsoParentThese)
        {
            DoParent(helper);
        }
    }

    private void DoParent(ParentHelper helper)
    {
        // Transform.Find takes a slash-separated path relative to rigRoot, such as "Hips/Spine".
        // If no bone matches, the child stays where it was.
        Transform bone = rigRoot.Find(helper.pathToBone);

        if (bone == null)
            return;

        helper.child.SetParent(bone);

        // Reset its transform completely to the bone's local space with offsets
        helper.child.localPosition = helper.positionOffset;
        helper.child.localRotation = Quaternion.Euler(helper.rotationOffset);
    }

    [System.Serializable]
    public class ParentHelper
    {
        public Transform child;
        public string pathToBone;
        public Vector3 positionOffset = Vector3.zero;
        public Vector3 rotationOffset = Vector3.zero;
    }
}
