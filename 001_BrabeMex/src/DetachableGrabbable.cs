/*
 * Tracks whether this grabbable sits in its networked place point and, on release, unparents it
 * only when it is not placed, so a placed object keeps its parent. Optional sounds play on placing
 * and removing.
 */
using Autohand;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

public class DetachableGrabbable : MonoBehaviour
{
    [SerializeField]
    private PlacePointNetworked placePoint;

    [Header("Audio")]
    [SerializeField]
    private bool usesAudioOnPlace;

    [ShowIf("usesAudioOnPlace")]
    [SerializeField]
    private AudioSource placeAudioSource;

    [ShowIf("usesAudioOnPlace")]
    [SerializeField]
    private AudioSource removeAudioSource;

    private Grabbable grabComponent;
    /// <summary>
    /// Set by the place point's OnPlace and cleared by OnRemove; ReleaseLid reads it to decide
    /// whether to detach.
    /// </summary>
    private bool isInPlacepoint;

    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        placePoint.OnPlace.AddListener(PlaceLid);
        placePoint.OnRemove.AddListener(RemoveLid);
        grabComponent.onRelease.AddListener(ReleaseLid);
    }

    private void PlaceLid(PlacePoint placepoint, Grabbable grabbable)
    {
        isInPlacepoint = true;

        if (usesAudioOnPlace)
        {
            placeAudioSource.Play();
        }
    }

    private void RemoveLid(PlacePoint placepoint, Grabbable grabbable)
    {
        isInPlacepoint = false;

        if (usesAudioOnPlace)
        {
            removeAudioSource.Play();
        }
    }

    private void ReleaseLid(Hand hand, Grabbable grabbable)
    {
        if (!isInPlacepoint)
        {
            transform.parent = null;
        }
    }
}
