/*
 * Connects the hazard objects to the activity list. Selecting one adds its asset to the UI, and
 * removing it from the list reactivates every hazard sharing that asset. Start, pause and end
 * switch the raycaster and all hazard colliders together; start and pause also raise their events,
 * while end raises none.
 */
using System.Collections.Generic;
using UnityEngine;

public class FSRaycastablesManager : MonoBehaviour
{
    public delegate void ActivityOneDelegate();
    public ActivityOneDelegate OnStartActivityOne;
    public ActivityOneDelegate OnPauseActivityOne;

    [SerializeField]
    private RaycastFireSafetyObj raycaster;
    [SerializeField]
    private FSActivityOneUI activityUI;
    [SerializeField]
    private List<FSRaycastable> allFireHazards;

    private void Start()
    {
        foreach (var raycastable in allFireHazards)
        {
            raycastable.OnSelect += SelectRaycastableAsFireHazard;
        }
    }

    public void SelectRaycastableAsFireHazard(FSRaycastable raycastable)
    {
        activityUI.AddEntryToList(raycastable.scriptableObject);
    }

    public void UnSelectRaycastableAsFireHazard(FSRaycastableSO fireHazardSO)
    {
        foreach (var child in allFireHazards)
        {
            // Matches by asset reference, so several hazards sharing one asset all return.
            if(child.scriptableObject == fireHazardSO)
            {
                child.gameObject.SetActive(true);
                // Puts the particle and audio back under the hazard after SelectObject detached
                // them.
                child.ReinitializeMyself();
            }
        }
    }

    public void StartActivity()
    {
        OnStartActivityOne?.Invoke();
        raycaster.SetRaycastingEnabled(true);
        foreach (var child in allFireHazards)
        {
            child.TurnOnCollider();
        }
    }

    public void PauseActivity()
    {
        OnPauseActivityOne?.Invoke();
        raycaster.SetRaycastingEnabled(false);
        foreach (var child in allFireHazards)
        {
            child.TurnOffCollider();
        }
    }

    public void EndActivity()
    {
        raycaster.SetRaycastingEnabled(false);
        foreach (var child in allFireHazards)
        {
            child.TurnOffCollider();
        }
    }
}
