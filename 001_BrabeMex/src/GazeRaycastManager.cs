/*
 * Each frame casts a ray from the local player's head camera, takes the nearest usable hit, and
 * drives gazeUI through Begin, Tick and End for the GazeNumberTarget it finds. A short grace
 * window keeps the current target through brief misses, so flicker at an edge doesn't restart the
 * UI. If Awake can't find the head camera, Update does nothing.
 */
using UnityEngine;
using BrabeMex.Misc;

public class GazeRaycastManager : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] GazeNumberUI gazeUI;
    [SerializeField] LayerMask passthroughLayers;

    [Header("Raycast")]
    [SerializeField] float maxDistance = 6f;
    [SerializeField] LayerMask raycastMask = ~0;

    [Header("Stability")]
    [SerializeField, Min(0f)] float gazeBreakGraceSeconds = 0.12f;

    Camera _cam;
    /// <summary>
    /// Hit buffer shared by all instances; RaycastNonAlloc fills at most 16 entries, so any hits
    /// beyond that are dropped.
    /// </summary>
    static readonly RaycastHit[] _hits = new RaycastHit[16];
    static readonly System.Collections.Generic.IComparer<RaycastHit> _byDistance =
        System.Collections.Generic.Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance));

    /// <summary>
    /// Seconds since the ray last found a target; any hit resets it to zero.
    /// </summary>
    float _timeSinceValidHit;
    GazeNumberTarget _current;

    void Awake()
    {
        var lp = LocalPlayerManager.GetInstance;
        if (lp != null && lp.aHPlayer != null && lp.aHPlayer.headCamera != null)
            _cam = lp.aHPlayer.headCamera;

        if (gazeUI != null && _cam != null)
            gazeUI.SetCamera(_cam);
    }

    void Update()
    {
        if (_cam == null || gazeUI == null)
            return;

        GazeNumberTarget hitTarget = RaycastForTarget();

        if (hitTarget != null)
            _timeSinceValidHit = 0f;
        else
            _timeSinceValidHit += Time.deltaTime;

        // At 60 fps with the default 0.12 s grace, seven missed frames (about 0.117 s) keep the
        // gaze and the eighth (about 0.133 s) ends it.
        bool keepGaze = _timeSinceValidHit <= gazeBreakGraceSeconds;

        if (keepGaze)
        {
            // Begin runs only when a new, non-null target appears; a miss inside the grace window
            // keeps _current and keeps ticking it.
            if (_current != hitTarget && hitTarget != null)
            {
                _current = hitTarget;
                gazeUI.Begin(_current);
            }

            if (_current != null)
                gazeUI.Tick(Time.deltaTime);

            return;
        }

        if (_current != null)
        {
            _current = null;
            gazeUI.End();
        }
    }

    GazeNumberTarget RaycastForTarget()
    {
        Ray ray = new Ray(_cam.transform.position, _cam.transform.forward);

        int hitCount = Physics.RaycastNonAlloc(
            ray,
            _hits,
            maxDistance,
            raycastMask,
            QueryTriggerInteraction.Ignore
        );

        if (hitCount == 0)
            return null;

        // RaycastNonAlloc returns hits in no set order, so only the filled part is sorted by
        // distance to walk from nearest outward.
        System.Array.Sort(_hits, 0, hitCount, _byDistance);

        for (int i = 0; i < hitCount; i++)
        {
            RaycastHit hit = _hits[i];

            Collider col = hit.collider;
            if (!col)
                continue;

            // Passthrough layers are skipped as if transparent; any other first hit blocks the
            // gaze, so a wall or untagged body in front of a piece returns null.
            if ((passthroughLayers.value & (1 << col.gameObject.layer)) != 0)
                continue;

            Rigidbody rb = hit.rigidbody != null ? hit.rigidbody : col.attachedRigidbody;
            if (rb == null)
                return null;

            if (!rb.gameObject.IsTaggedAs("Algebra_Piece"))
                return null;

            GazeNumberTarget target = rb.GetComponent<GazeNumberTarget>();
            if (target != null)
                return target;
        }

        return null;
    }
}
