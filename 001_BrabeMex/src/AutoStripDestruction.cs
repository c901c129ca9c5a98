/*
 * Waits disableDelay seconds after Start, then turns off every MeshRenderer found on this object
 * and its children, so they stop drawing but stay in the scene.
 */
using System;
using System.Collections;
using CW.Common;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class AutoStripDestruction : MonoBehaviour
{
    public float disableDelay = 10f;

    void Start()
    {
        StartCoroutine(DisableMeshRendererAfterDelay());
    }

    private IEnumerator DisableMeshRendererAfterDelay()
    {
        yield return new WaitForSeconds(disableDelay);

        foreach (var meshRenderer in GetComponentsInChildren<MeshRenderer>())
        {
            meshRenderer.enabled = false;
        }
    }
}
