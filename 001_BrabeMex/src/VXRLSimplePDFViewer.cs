/*
 * Spawns one PDF interactor in the first container, then moves it every frame to whichever
 * container's marker point is closest to the main camera. SimplePDFViewerContainer supplies a
 * spawn transform, either display or itself, and a marker point offset in that transform's space,
 * and draws both as gizmos. VXRLSimplePDFViewer tracks the active container and reparents only
 * when the closest container changes.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class SimplePDFViewerContainer : MonoBehaviour
{
    [SerializeField]
    private Transform display;

    [SerializeField]
    private Vector3 offset;

    public Transform SpawnPoint => display != null ? display : transform;
    /// <summary>
    /// The offset is in the spawn transform's local space, so it rotates and scales with it. For
    /// example, an offset of (0,0,1) sits one local unit along the display's forward axis.
    /// </summary>
    public Vector3 DistanceLocation => display != null ? display.TransformPoint(offset) : transform.TransformPoint(offset);

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(DistanceLocation, .02f);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Matrix4x4 oldMatrix = Gizmos.matrix;
        Gizmos.matrix = SpawnPoint.localToWorldMatrix;
        // Drawn in the spawn point's space, this is a unit square outline in its local XY plane.
        Gizmos.DrawWireCube(Vector3.zero, new Vector3(1, 1, 0));
        Gizmos.matrix = oldMatrix;
    }
}
public class VXRLSimplePDFViewer : MonoBehaviour
{
    [SerializeField]
    private string pdfName = "GENERIC";

    [SerializeField]
    private List<SimplePDFViewerContainer> containers;

    [SerializeField]
    private SimplePDFViewerInteractor interactorPrefab;

    [ReadOnly]
    public SimplePDFViewerInteractor _spawnedPrefab;

    [ReadOnly]
    public SimplePDFViewerContainer activeContainer;

    private Camera cachedCamera;

    void Start()
    {
        // Camera.main is read once here, and GetClosestContainer measures from this cached camera.
        cachedCamera = Camera.main;

        if (interactorPrefab == null)
            return;

        if (containers.Count == 0)
            return;

        if (containers[0] == null)
            return;

        _spawnedPrefab = Instantiate(interactorPrefab, containers[0].SpawnPoint);
        _spawnedPrefab.Initialize(pdfName);
        activeContainer = containers[0];
    }

    void Update()
    {
        if (_spawnedPrefab == null)
            return;

        SimplePDFViewerContainer closest = GetClosestContainer();
        if (closest != activeContainer)
        {
            ReparentInteractor(closest);
        }
    }

    private SimplePDFViewerContainer GetClosestContainer()
    {
        SimplePDFViewerContainer closestContainer = null;
        // Squared distances are enough for comparison, and on a tie the earlier container in the
        // list is kept.
        float closestDistance = float.PositiveInfinity;

        foreach (var container in containers)
        {
            float distance = (container.DistanceLocation - cachedCamera.transform.position).sqrMagnitude;
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestContainer = container;
            }
        }
        return closestContainer;
    }

    private void ReparentInteractor(SimplePDFViewerContainer newContainer)
    {
        // The parent is set without keeping the world pose, and the local pose is then zeroed so
        // the interactor sits exactly at the spawn point.
        _spawnedPrefab.transform.SetParent(newContainer.SpawnPoint, false);
        _spawnedPrefab.transform.localPosition = Vector3.zero;
        _spawnedPrefab.transform.localRotation = Quaternion.identity;
        // Inverting the spawn point's own local scale cancels it. For example, a spawn point
        // scaled (2,2,1) gives the interactor a scale of (0.5,0.5,1).
        _spawnedPrefab.transform.localScale = new Vector3(1f / newContainer.SpawnPoint.localScale.x,
                                                          1f / newContainer.SpawnPoint.localScale.y,
                                                          1f / newContainer.SpawnPoint.localScale.z);
        activeContainer = newContainer;
    }
}
