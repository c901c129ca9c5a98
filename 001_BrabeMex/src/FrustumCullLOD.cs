/*
 * Tracks whether this object's renderer is visible to any camera, setting outOfFrustum from
 * Unity's visibility callbacks.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class FrustumCullLOD : MonoBehaviour
{
    public VRIK vrik;

    public NetworkPlayerLOD networkPlayerLOD;

    public bool outOfFrustum;

    private void Awake()
    {

    }

    private void OnBecameVisible()
    {
        outOfFrustum = false;
    }

    private void OnBecameInvisible()
    {
        outOfFrustum = true;
    }
}
