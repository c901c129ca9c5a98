/*
 * Helpers for finding a named object in a hierarchy and for making one object follow another
 * through Unity animation constraints. Each setup method reuses the object's constraint of that
 * kind or adds one, removes all its sources, and adds one full-weight source before switching it
 * on.
 */
using UnityEngine;
using UnityEngine.Animations;

public static class UMAUtils
{
    /// <summary>
    /// Depth-first search that tests root itself before its children and returns the first match in
    /// child order, or null when no object in the tree has the name.
    /// </summary>
    public static GameObject FindChildWithName(GameObject root, string name)
    {
        if (root.name == name)
        {
            return root;
        }
        foreach (Transform child in root.transform)
        {
            GameObject found = FindChildWithName(child.gameObject, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
    public static void SetupParentConstraint(GameObject constrained, GameObject parent)
    {
        // Calling again on the same object replaces the source rather than adding a second one,
        // because all existing sources are removed below.
        ParentConstraint constraint = constrained.GetComponent<ParentConstraint>();
        
        if (constraint == null)
        {
            constraint = constrained.AddComponent<ParentConstraint>();
        }
        
        while (constraint.sourceCount > 0)
        {
            constraint.RemoveSource(0);
        }
        
        ConstraintSource cs = new ConstraintSource();
        cs.sourceTransform = parent.transform;
        cs.weight = 1f;
        constraint.AddSource(cs);
        constraint.SetSource(0,cs);
        constraint.constraintActive = true;
        // Locked, as in the rotation setup; the position setup does not set locked.
        constraint.locked = true;
    }
    
    public static void SetupParentConstraint(Transform constrained, Transform parent)
    {
        SetupParentConstraint(constrained.gameObject, parent.gameObject);
    }

    public static string[] colorsToControl = { "Shirt Colour" };
    
    /// <summary>
    /// Unlike the parent setup, this sets a translation offset, zero by default, and does not set
    /// locked.
    /// </summary>
    public static void SetupPositionConstraint(GameObject constrained, GameObject target, Vector3 positionOffset = default)
    {
        PositionConstraint constraint = constrained.GetComponent<PositionConstraint>();
    
        if (constraint == null)
        {
            constraint = constrained.AddComponent<PositionConstraint>();
        }
    
        while (constraint.sourceCount > 0)
        {
            constraint.RemoveSource(0);
        }
    
        ConstraintSource cs = new ConstraintSource();
        cs.sourceTransform = target.transform;
        cs.weight = 1f;
        constraint.AddSource(cs);
    
        // Apply the position offset
        constraint.translationOffset = positionOffset; 
        constraint.constraintActive = true;
    }

    /// <summary>
    /// Takes Transforms rather than GameObjects and applies a rotation offset in Euler degrees,
    /// zero by default. Like the parent setup, it ends with the constraint active and locked.
    /// </summary>
    public static void SetupRotationConstraint(Transform constrained, Transform target, Vector3 rotationOffset = default)
    {
        RotationConstraint constraint = constrained.GetComponent<RotationConstraint>();

        if (constraint == null)
        {
            constraint = constrained.gameObject.AddComponent<RotationConstraint>();
        }

        while (constraint.sourceCount > 0)
        {
            constraint.RemoveSource(0);
        }

        ConstraintSource cs = new ConstraintSource();
        cs.sourceTransform = target;
        cs.weight = 1f;
        constraint.AddSource(cs);

        constraint.SetSource(0, cs);

        // Apply the rotation offset
        constraint.rotationOffset = rotationOffset; 
        constraint.constraintActive = true;
        constraint.locked = true;
    }
}
