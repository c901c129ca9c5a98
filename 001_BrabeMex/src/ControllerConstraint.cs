using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;

/// <summary>
/// Controls hand weights for claw type hand on controllers
/// </summary>
public class ControllerConstraint
{
    private VRInputDeviceType deviceType;
    private ParentConstraint constraint;
    List<ConstraintSource> sources = new List<ConstraintSource>();
    ConstraintSource mainSource;
    public bool rotateLeft;
    bool initialized;
    /// <summary>
    /// The main transform is always kept at index 0, because every weight rule below treats slot 0
    /// as the main source. An existing first source is moved to the end rather than dropped.
    /// </summary>
    public ControllerConstraint(ParentConstraint constraint, Transform oTransform, VRInputDeviceType deviceType)
    {
        this.constraint = constraint;
        this.deviceType = deviceType;
        constraint.GetSources(sources);
        if (sources.Count == 0)
        {
            mainSource = NewConstraint(oTransform);
            sources.Add(mainSource);
        }
        else
        {
            if (sources[0].sourceTransform != oTransform)
            {
                mainSource = NewConstraint(oTransform);
                var s = sources[0];
                sources[0] = mainSource;
                sources.Add(s);
            }
            else
            {
                mainSource = sources[0];
            }
        }
        constraint.SetSources(sources);
    }
    ConstraintSource NewConstraint(Transform transform, float weight = 1)
    {
        return new ConstraintSource { sourceTransform = transform, weight = weight };
    }
    bool Contains(Transform transform)
    {
        bool contains = false;
        foreach(var item in sources)
        {
            if(item.sourceTransform == transform)
            {
                contains = true;
                break;
            }
        }
        return contains;
    }
    /// <summary>
    /// The main source gets 1 - trigger, and the other sources share the trigger value equally.
    /// Example: trigger 0.6 with three sources gives main 0.4 and the other two 0.3 each, for a
    /// total of 1.
    /// </summary>
    public void SetWeights(float triggerValue)
    {
        // we need to store this so it doesn't snap 
        Vector3 rotationOffset = constraint.transform.localEulerAngles - constraint.rotationAtRest;
        // Get the number of sources. there should always be at least 1 because we add the main.
        var count = sources.Count;

        // With only the main source there is nothing to blend to, so it is held at full weight
        // whatever the trigger.
        if (count == 1)
        {
            sources[0] = NewConstraint(sources[0].sourceTransform);
            constraint.SetSources(sources);
            return;
        }
        // This turns the weights into a percentage amount on a 1 to 0 range based on count
        // The first item is always the main constraint.  Father constraints come after and replace it gradually as you press the trigger
        // For a controller, this a claw style grip as the fingers close
        sources[0] = NewConstraint(sources[0].sourceTransform, (1 - triggerValue));
        float newWeight = triggerValue / (count - 1);
        // Set the rest of the weights
        SetWeights(count, newWeight);
        // rotates the controller on its axis if true
        // uses rotationAtRest to rotate as its weight changes
        // should be used without another constraint on the opposite axis so it doesn't conflict
        if (deviceType == VRInputDeviceType.Left && rotateLeft)
        {
            // adjust to keep hand position consistent
            constraint.rotationAtRest = new Vector3(0, 0, (rotationOffset + constraint.transform.localEulerAngles * -2).z);
        }

    }
    /// <summary>
    /// Every non-main source, including the new one, gets an equal share of what the main source
    /// leaves. Example: main 0.4 with three sources before adding gives 0.6 / 3 = 0.2 each.
    /// </summary>
    public void AddSource(Transform transform)
    {
        if (transform == null) return;
        if (Contains(transform)) return;
        int currentTotalSources = sources.Count;
        float newDividedWeight = (1 - sources[0].weight) / currentTotalSources;
        // Apply is off here because SetSources runs once, after the new source is added.
        SetWeights(currentTotalSources, newDividedWeight, false);
        ConstraintSource newSource = NewConstraint(transform, newDividedWeight);
        sources.Add(newSource);
        constraint.SetSources(sources);
    }
    /// <summary>
    /// The search starts at 1, so the main source is never removed. Before removal, the constrained
    /// transform takes the removed source's pose.
    /// </summary>
    public void RemoveSource(Transform transform)
    {
        if (transform == null) return;
        int currentTotalSources = sources.Count;
        bool removed = false;
        for (int i = 1; i < currentTotalSources; i++)
        {
            if (sources[i].sourceTransform == transform)
            {
                constraint.transform.position = sources[i].sourceTransform.position;
                constraint.transform.rotation = sources[i].sourceTransform.rotation;
                sources.RemoveAt(i);
                currentTotalSources -= 1;
                removed = true;
                break;
            }
        }
        // Nothing matched, so weights are left as they were.
        if (!removed) return;
        // Back to only the main source, which is reset to full weight.
        if (currentTotalSources == 1)
        {
            sources[0] = NewConstraint(sources[0].sourceTransform);
            constraint.SetSources(sources);
            return;
        }
        var newDiviedWeight = (1 - mainSource.weight) / currentTotalSources;
        SetWeights(currentTotalSources, newDiviedWeight);
    }
    /// <summary>
    /// Index 0 is never touched here; callers set the main weight themselves.
    /// </summary>
    void SetWeights(int count, float weight, bool apply = true)
    {
        for (int i = 1; i < count; i++)
        {
            sources[i] = NewConstraint(sources[i].sourceTransform, weight);
        }
        if (apply)
        {
            constraint.SetSources(sources);
        }
    }
    /// <summary>
    /// Only the local list shrinks. The constraint keeps its old sources until the next SetSources
    /// call, for example from SetWeights.
    /// </summary>
    public void ResetSources()
    {
        // Get the number of sources. there should always be at least 1 because we add the main.
        var count = sources.Count;
        for (int i = count - 1; i >= 1; i--)
        {
            sources.RemoveAt(i);
        }
    }
    public void RemoveSourcesExcept(Transform transform)
    {
        // This walks backwards so removals don't shift entries not yet visited. Index 0 is always
        // kept.
        for (int i = sources.Count - 1; i > 0; i--)
        {
            if (sources[i].sourceTransform != transform)
                sources.RemoveAt(i);
        }
    }
    private void Log(List<ConstraintSource> ss)
    {
        string s = "";
        foreach (var item in ss)
        {
            s += item.weight.ToString() + " ";
        }
        Debug.Log(s);
    }
}
