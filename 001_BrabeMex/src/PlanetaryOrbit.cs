/*
 * Moves a planet around a center point about world up at 360 / orbitalPeriod degrees per second,
 * while it spins on its own axis at 360 / solarDayTime. The motion runs in Update or LateUpdate,
 * as lateUpdateOrbit chooses. For grabbable planets a placeholder keeps orbiting at the same rate.
 * The first hand to grab sends a telegram that stops the planet's orbit and trail on all clients.
 * The last release sends one that moves the planet back to the placeholder, after which orbiting
 * resumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autohand;
using CreatorSpace;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;

public class PlanetaryOrbit : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] 
    private float catchUpSpeed = 2f;

    [Tooltip("How many seconds to orbit the center point")]
    [SerializeField] 
    private float orbitalPeriod;

    [Tooltip("Equates to 1 day = 1 second")]
    [SerializeField]
    private float solarDayTime;

    [SerializeField]
    private bool retrogradeRotation;

    [SerializeField]
    private bool lateUpdateOrbit;

    [SerializeField]
    private bool isGrabbable;

    [ShowIf("isGrabbable")]
    [SerializeField]
    private Transform transformPlaceholder;

    private Grabbable grabComponent;

    /// <summary>
    /// True from a grab until ReturnToOrbit reaches the placeholder; while it is true, Orbit leaves
    /// the planet where it is.
    /// </summary>
    private bool isOutOfOrbit;

    private TrailRenderer trailRenderer;
    [SerializeField]

    private Transform objectToOrbitAround;

    private Vector3 selfRotationVector;

    private float rotationSpeed;
    private float orbitSpeed;

    [Button]
    void Grab()
    {
        isOutOfOrbit = true;
        trailRenderer.enabled = false;
        trailRenderer.Clear();
    }
    [Button]
    void Release()
    {
        StartCoroutine(ReturnToOrbit());
    }

    void Start()
    {
        if (retrogradeRotation)
        {
            // Retrograde planets spin the opposite way because they rotate about down instead of
            // up.
            selfRotationVector = Vector3.down;
        }
        else
        {
            selfRotationVector = Vector3.up;
        }

        trailRenderer = GetComponent<TrailRenderer>();
        rotationSpeed = 360 / solarDayTime;
        // Example: orbitalPeriod 20 gives 18 degrees per second, one full orbit every 20 seconds.
        orbitSpeed = 360 / orbitalPeriod;

        if (isGrabbable)
        {
            grabComponent = GetComponent<Grabbable>();
            grabComponent.onGrab.AddListener(OnGrabNetworked);
            grabComponent.onRelease.AddListener(OnReleaseNetworked);
        }
    }

    void Update()
    {
        if (!lateUpdateOrbit)
        {
            Orbit();
        }
    }

    void LateUpdate()
    {
        if (lateUpdateOrbit)
        {
            Orbit();
        }
    }

    private void OnGrabNetworked(Hand hand, Grabbable grabbable)
    {
        // HeldCount is 1 only for the first hand, so a second hand grabbing does not send the
        // telegram again.
        if (grabbable.HeldCount(true, true, true) == 1)
        {
            photonView.SendTelegram(nameof(OnGrabNetworked), RpcTarget.All);
        }
    }

    private void OnGrab()
    {
        // Stopping coroutines cancels a return still in progress, so a re-grab in the middle of a
        // return keeps the planet out of orbit.
        StopAllCoroutines();
        isOutOfOrbit = true;
        trailRenderer.enabled = false;
        trailRenderer.Clear();
    }

    private void OnReleaseNetworked(Hand hand, Grabbable grabbable)
    {
        // The return starts only once no hand still holds the planet.
        if (grabbable.HeldCount(true, true, true) == 0)
        {
            photonView.SendTelegram(nameof(OnReleaseNetworked), RpcTarget.All);
        }
    }
     
    private void OnRelease()
    {
        StartCoroutine(ReturnToOrbit());
    }

    private IEnumerator ReturnToOrbit()
    {
        // Closes in at catchUpSpeed units per second on top of the placeholder's own movement, so
        // the return ends even while the placeholder keeps moving.
        Vector3 lastPlaceholderPosition = transformPlaceholder.position;
        while (Vector3.Distance(transform.position, transformPlaceholder.position) > 0.01f)
        {
            float placeholderStep = Vector3.Distance(transformPlaceholder.position, lastPlaceholderPosition);
            lastPlaceholderPosition = transformPlaceholder.position;
            // Example: catchUpSpeed 2 and a 0.02 s frame let the planet move 0.04 plus the
            // distance the placeholder covered that frame.
            transform.position = Vector3.MoveTowards(transform.position, transformPlaceholder.position, catchUpSpeed * Time.deltaTime + placeholderStep);
            // Checked here, before the placeholder moves on, so a placeholder that moves over 0.01
            // a frame still lets the return end.
            if (Vector3.Distance(transform.position, transformPlaceholder.position) <= 0.01f) break;
            yield return null;
        }
    
        trailRenderer.enabled = true;
        isOutOfOrbit = false;
    }

    private void Orbit()
    {
        if (isGrabbable)
        {
            // The placeholder turns by orbitSpeed, so it stays in step with the planet.
            transformPlaceholder.RotateAround(objectToOrbitAround.position, Vector3.up, orbitSpeed * Time.deltaTime);
        }

        if (!isOutOfOrbit)
        {
            transform.RotateAround(objectToOrbitAround.position, Vector3.up, orbitSpeed * Time.deltaTime);
            transform.Rotate(selfRotationVector, rotationSpeed * Time.deltaTime);
        }

    }

    public void LazyRegister()
    {
        // The registered names are those of the networked senders, but each maps to the local
        // OnGrab or OnRelease, which does the work.
        Telegram.Register(nameof(OnGrabNetworked), photonView, (Action)OnGrab);
        Telegram.Register(nameof(OnReleaseNetworked), photonView, (Action)OnRelease);
    }
}
