using UnityEngine;

/// <summary>
/// A loose screw that can be set into a ScrewPlace: once begun, it belongs to that place and its
/// body stops falling, since the place's line moves it from then on.
/// </summary>
public class ScrewGrabbable : MonoBehaviour
{
    public ScrewPlace currentPlace;

    public void OnBeginScrew(ScrewPlace place)
    {
        currentPlace = place;
        if (TryGetComponent(out Rigidbody body)) body.isKinematic = true;
    }
}
