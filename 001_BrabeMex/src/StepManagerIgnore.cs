using UnityEngine;

/// <summary>
/// Has no members; it acts only as a marker component.
/// </summary>
public class StepManagerIgnore : MonoBehaviour
{
    //Simple component placed on any GameObject that tells StepManager to cease the search to avoid nasty business.
}
