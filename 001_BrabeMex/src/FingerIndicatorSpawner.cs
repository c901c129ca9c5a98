/*
 * Places a copy of a sphere prefab on the tip of each enabled finger of the left and right hands
 * bound by a tracking linker. When tracking becomes ready, both hands are spawned for regardless
 * of the cache. Afterwards, Update compares the linker's bound hands with cached references and
 * spawns again only when a reference changes. Losing tracking or disabling the component clears
 * the cached hands, so the next ready signal or change spawns afresh. Spawned objects are parented
 * to the finger tips and recorded in per-side lists.
 */
using System.Collections.Generic;
using Autohand;
using UnityEngine;

/// <summary>
/// Spawns debug finger indicator objects on tracked hand fingers.
/// </summary>
public class FingerIndicatorSpawner : MonoBehaviour
{
    [Header("References")]
    [SerializeField] HandTrackingLinker handTrackingLinker;

    [Header("Settings")]
    [SerializeField] float yOffset = 0.0226f;
    [SerializeField] float thumbYOffset = 0.02f;
    [SerializeField] GameObject sphereIndicator;

    [Header("Finger Spawning")]
    [SerializeField] FingerSpawnSettings leftHandFingers = new FingerSpawnSettings();
    [SerializeField] FingerSpawnSettings rightHandFingers = new FingerSpawnSettings();

    readonly List<GameObject> leftIndicators = new List<GameObject>();
    readonly List<GameObject> rightIndicators = new List<GameObject>();

    private Hand currentLeftHand;
    private Hand currentRightHand;

    #region Unity Functions

    void OnEnable()
    {
        if (handTrackingLinker == null)
        {
            return;
        }

        handTrackingLinker.TrackingReady += HandleTrackingReady;
        handTrackingLinker.TrackingLost += HandleTrackingLost;

        // Subscribing alone would miss a ready signal that fired before this component was
        // enabled, so an already-ready linker is handled immediately.
        if (handTrackingLinker.IsTrackingReady)
        {
            HandleTrackingReady();
        }
    }

    void OnDisable()
    {
        if (handTrackingLinker != null)
        {
            handTrackingLinker.TrackingReady -= HandleTrackingReady;
            handTrackingLinker.TrackingLost -= HandleTrackingLost;
        }

        currentLeftHand = null;
        currentRightHand = null;
    }

    void Update()
    {
        if (handTrackingLinker == null || !handTrackingLinker.IsTrackingReady)
        {
            return;
        }

        RefreshHandIfChanged(handTrackingLinker.BoundLeftHand, ref currentLeftHand, leftIndicators, leftHandFingers, false);
        RefreshHandIfChanged(handTrackingLinker.BoundRightHand, ref currentRightHand, rightIndicators, rightHandFingers, false);
    }

    #endregion

    #region Private Methods

    private void HandleTrackingReady()
    {
        RefreshHandIfChanged(handTrackingLinker.BoundLeftHand, ref currentLeftHand, leftIndicators, leftHandFingers, true);
        RefreshHandIfChanged(handTrackingLinker.BoundRightHand, ref currentRightHand, rightIndicators, rightHandFingers, true);
    }

    private void HandleTrackingLost()
    {
        currentLeftHand = null;
        currentRightHand = null;
    }

    /// <summary>
    /// The cache is updated before the null checks, so a hand that is null or lacks fingers is
    /// still remembered and is not retried every frame until the reference changes again.
    /// </summary>
    private void RefreshHandIfChanged(Hand newHand, ref Hand cachedHand, List<GameObject> indicatorList, FingerSpawnSettings fingerSettings, bool forceRespawn = false)
    {
        bool handChanged = cachedHand != newHand;

        if (!forceRespawn && !handChanged)
        {
            return;
        }

        cachedHand = newHand;

        if (newHand == null || newHand.fingers == null || sphereIndicator == null)
        {
            return;
        }

        SpawnForHand(newHand, indicatorList, fingerSettings);
    }

    private void SpawnForHand(Hand hand, List<GameObject> indicatorList, FingerSpawnSettings fingerSettings)
    {
        for (int i = 0; i < hand.fingers.Length; i++)
        {
            // The loop index is passed straight to IsEnabled, so the settings' slot order must
            // match the order of hand.fingers.
            if (!fingerSettings.IsEnabled(i))
            {
                continue;
            }

            Finger finger = hand.fingers[i];
            if (finger == null || finger.tip == null)
            {
                continue;
            }

            GameObject indicator = Instantiate(sphereIndicator);
            indicator.name = "sphereIndicator_" + hand.name + "_" + finger.name;

            Transform indicatorTransform = indicator.transform;
            // Parenting with worldPositionStays false makes the following local position and
            // rotation relative to the tip, so the sphere sits along the tip's local Y axis and
            // moves with it.
            indicatorTransform.SetParent(finger.tip, false);

            // The first finger in the array uses thumbYOffset; every other finger uses yOffset.
            float usedYOffset = i == 0 ? thumbYOffset : yOffset;

            indicatorTransform.localPosition = new Vector3(0f, usedYOffset, 0f);
            indicatorTransform.localRotation = Quaternion.identity;

            indicatorList.Add(indicator);
        }
    }

    #endregion
}
