/*
 * Puts the local player into mixed reality. On a reparent or a manual call, MixedRealitySetup adds
 * AR plane, mesh and anchor managers to the LocalPlayerManager object, changes player controls and
 * collider, and starts CameraSetupRoutine to bring up camera passthrough. Set_Up then lets Update
 * keep network avatar visibility in step with the player list and move the collision mesh copy
 * onto the AR mesh. AskSpatialPermissions is a separate entry point that only forwards grant or
 * denial through the UnityEvents. The two Inflate methods push mesh vertices outward along
 * normals, and CollisionMeshSetter uses the per-vertex variant for the visible copy.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UMA.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Android;
using UnityEngine.XR;
using UnityEngine.XR.Management;

using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using UnityEngine;
using Unity.VisualScripting;
using System;

public class VXRL_MixedRealitySetterUpper : MonoBehaviourPun
{
    /// <summary>
    /// Falls back to Camera.main when unset, in both the enable and disable paths of the
    /// passthrough toggle.
    /// </summary>
    [SerializeField] private Camera HeadCamera;
    /// <summary>
    /// When true, passthrough clears the camera to transparent solid colour, and disabling restores
    /// Skybox and originalColor.
    /// </summary>
    [SerializeField] private bool AlterCamFlags = true;
    [SerializeField] private bool recenterToOrigin = true;
    public bool RenderNametags = true;
    public bool autoSwitchToStanding = true;
    /// <summary>
    /// Read both at the end of CameraSetupRoutine (ToggleBoundary(false)) and in OnDestroy
    /// (ToggleBoundary(true)).
    /// </summary>
    public bool disableBoundary = true;
    public bool disablePlayerCollider = true;
    public bool AttachPlaneManager = true;
    public bool AttachAnchorManager = true;

    Color originalColor;

    float _lastFrameTime;

    /// <summary>
    /// Lets Update run MixedRealitySetup by itself when the parent differs from CurrentParent; when
    /// false, setup happens only through ManualMRSetup.
    /// </summary>
    [SerializeField] private bool PerformAtReparent;

    [SerializeField] private Transform Origin;

    [Header("This sets the generated AR Plane Manager's prefab")]
    [SerializeField] private GameObject PlanePrefab;
    [Header("This sets the generated AR Mesh Manager's prefab")]
    [ConditionalHide("UseSpaceMesh")]
    [SerializeField] private GameObject meshPrefab;
    [ConditionalHide("UseSpaceMesh")]
    [SerializeField] private GameObject meshColPrefab;
    Transform CurrentParent;

    XRInputSubsystem xrInputSubsystem;

    /// <summary>
    /// Permission name checked and requested on Android, and the value logged by both permission
    /// callbacks.
    /// </summary>
    [SerializeField]
    [Tooltip("The Android system permission to request")]
    string m_PermissionId = "com.oculus.permission.USE_SCENE";
    const string k_DefaultPermissionId = "com.oculus.permission.USE_SCENE";

    [Tooltip("Invoked when permission is denied")]
    [SerializeField] UnityEvent<string> m_PermissionDenied;

    [Tooltip("Invoked when permission is granted")]
    [SerializeField] UnityEvent<string> m_PermissionGranted;


    public UnityEvent MixedRealityBegan;


    public bool RenderAvatars;

    /// <summary>
    /// Gates creation of the ARMeshManager and the collision mesh coroutine during setup.
    /// </summary>
    public bool UseSpaceMesh;
    GameObject secondaryMesh;

    [ConditionalHide("UseSpaceMesh")]
    public bool useNormals;
    [ConditionalHide("UseSpaceMesh")]
    public bool useCollisions = true;
    /// <summary>
    /// Copied straight into ARMeshManager.density, so the slider's 0 to 1 range is the range the
    /// manager receives.
    /// </summary>
    [ConditionalHide("UseSpaceMesh"), Range(0, 1)]
    public float Tesselation = 0.5f;

    [HideInInspector]
    public ARAnchorManager anchorManager;

    [HideInInspector]
    public ARPlaneManager planeManager;
    [HideInInspector]
    public ARCameraBackground backgroundManager;
    [HideInInspector]
    public ARCameraManager cameraManager;
    [HideInInspector]
    public ARMeshManager meshManager;
    [HideInInspector]
    public ARSession sessionManager;

    Dictionary<TrackableId, int> meshHashes = new Dictionary<TrackableId, int>();

    /// <summary>
    /// Player list size seen last frame; UpdateNetworkPlayerAvatars does work only when this
    /// differs from the current count.
    /// </summary>
    int PlayerCount = 0;

    [HideInInspector]
    public bool Set_Up;

    /// <summary>
    /// Hooks recentering to tracking origin changes. Any exception, such as a missing active
    /// loader, is swallowed and leaves xrInputSubsystem unset, so no recentering happens.
    /// </summary>
    private void OnEnable()
    {
        try
        {
            if (XRGeneralSettings.Instance != null && XRGeneralSettings.Instance.Manager != null)
            {
                xrInputSubsystem = XRGeneralSettings.Instance.Manager.activeLoader.GetLoadedSubsystem<XRInputSubsystem>();
                if (xrInputSubsystem != null)
                {
                    xrInputSubsystem.trackingOriginUpdated += XrInputSubsystem_trackingOriginUpdated;
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Releases the MixedReality force-standing reason and, when boundaries were turned off, starts
    /// the boundary routine with true.
    /// </summary>
    private void OnDestroy()
    {
        LocalPlayerManager.GetInstance.SetForceStanding(LocalPlayerManager.ForceStandingReason.MixedReality, false);

        if (disableBoundary)
        {
            ToggleBoundary(true);
        }
    }

    private void XrInputSubsystem_trackingOriginUpdated(XRInputSubsystem obj)
    {
        if (recenterToOrigin)
        {
            RecenterPlayer();

        }
    }

    /// <summary>
    /// Removes the handler added in OnEnable so the subsystem does not keep calling a disabled
    /// component.
    /// </summary>
    private void OnDisable()
    {
        if (xrInputSubsystem != null)
        {
            xrInputSubsystem.trackingOriginUpdated -= XrInputSubsystem_trackingOriginUpdated;
        }
    }

    public void AskSpatialPermissions()
    {
        // A null runtime name becomes empty so the substring checks below never see null.
        var runtime = UnityEngine.XR.OpenXR.OpenXRRuntime.name ?? string.Empty;
        Debug.LogWarning($"Current headset is read as: {runtime}");

        // Runtimes whose name contains "vive" or "openxr" are treated as granted at once, with no
        // Android prompt.
        if (runtime.ContainsInsensitive("vive") || runtime.ContainsInsensitive("openxr"))
        {
            Debug.LogWarning($"Passthrough Permissions not needed for: {runtime}");
            OnPermissionGranted(m_PermissionId);
            return;
        }

        if (Permission.HasUserAuthorizedPermission(m_PermissionId))
        {
            OnPermissionGranted(m_PermissionId);
            return;
        }

        // The request is asynchronous; the grant or denial reaches the UnityEvents through these
        // callbacks later.
        var callbacks = new PermissionCallbacks();
        callbacks.PermissionDenied += OnPermissionDenied;
        callbacks.PermissionGranted += OnPermissionGranted;

        Debug.LogWarning($"Requesting permission for: {m_PermissionId}");
        Permission.RequestUserPermission(m_PermissionId, callbacks);
    }

    /// <summary>
    /// Enabling goes through the multi-frame coroutine, while disabling only restores the camera's
    /// clear flags and colour; the AR components stay as they are.
    /// </summary>
    public void ToggleCameraPassthroughEffect(bool enable)
    {
        if (enable)
        {
            StartCoroutine(CameraSetupRoutine());
        }
        else
        {
            if (!HeadCamera)
            {
                HeadCamera = Camera.main;
            }

            if (AlterCamFlags)
            {

                HeadCamera.clearFlags = CameraClearFlags.Skybox;
                HeadCamera.backgroundColor = originalColor;

            }
        }
    }

    /// <summary>
    /// Brings AR up in a fixed order with an end-of-frame wait between steps: session disabled,
    /// camera manager and background found or added and disabled, camera cleared to transparent,
    /// camera components enabled, and the session enabled last. Enabling the session before its
    /// camera components exist would start it without them.
    /// </summary>
    IEnumerator CameraSetupRoutine()
    {
        Debug.LogError("MR: BEGIN");

        if (!HeadCamera)
        {
            HeadCamera = Camera.main;
        }

        // Reuses any ARSession in the scene, else creates one on a new GameObject.
        sessionManager = FindAnyObjectByType<ARSession>() ?? new GameObject("AR Session").AddComponent<ARSession>();
        sessionManager.enabled = false;
        

        Debug.LogError($"MR: {sessionManager}");

        // allow components/devices to init
        yield return new WaitForEndOfFrame();

        // get or create AR components on the camera
        cameraManager = HeadCamera.GetComponent<ARCameraManager>() ?? HeadCamera.gameObject.AddComponent<ARCameraManager>();
        backgroundManager = HeadCamera.GetComponent<ARCameraBackground>() ?? HeadCamera.gameObject.AddComponent<ARCameraBackground>();

        if (cameraManager)
        {
            cameraManager.enabled = false;
        }

        if (backgroundManager)
        {
            backgroundManager.enabled = false;
        }

        // allow components/devices to init
        yield return new WaitForEndOfFrame();

        if (AlterCamFlags)
        {
           
            HeadCamera.clearFlags = CameraClearFlags.SolidColor;
            HeadCamera.backgroundColor = Color.clear;
        }
        // allow components/devices to init
        yield return new WaitForEndOfFrame();

        // enable AR components
        cameraManager.enabled = true;
        backgroundManager.enabled = true;

        yield return new WaitForEndOfFrame();

        // lastly enable the AR session
        sessionManager.enabled = true;

       yield return new WaitForEndOfFrame();

        Debug.LogError($"MR: READY  (ARState={ARSession.state})");

        // ToggleBoundary receives !disableBoundary, which is always false inside this branch.
        if(disableBoundary)
        {
            ToggleBoundary(!disableBoundary);
        }


    }

    /// <summary>
    /// Needs LocalPlayerManager.GetInstance and its aHPlayer to exist; calls reach it through
    /// ManualMRSetup or Update, both of which swallow exceptions.
    /// </summary>
    void MixedRealitySetup()
    {
        if(AttachPlaneManager)
        {
            planeManager = LocalPlayerManager.GetInstance.gameObject.AddComponent<ARPlaneManager>();
            // Disabled while the prefab and detection mode are set, then enabled, so the manager
            // starts with both horizontal and vertical detection.
            planeManager.enabled = false;
            planeManager.planePrefab = PlanePrefab;
            planeManager.requestedDetectionMode = UnityEngine.XR.ARSubsystems.PlaneDetectionMode.Horizontal | UnityEngine.XR.ARSubsystems.PlaneDetectionMode.Vertical;
            planeManager.enabled = true;
        }
        

        if(UseSpaceMesh)
        {

            // Mesh parent sits at the player manager's local origin with identity rotation, so
            // generated chunks share the player's frame.
            GameObject meshParent = new GameObject();
            meshParent.transform.parent = LocalPlayerManager.GetInstance.transform;
            meshParent.transform.localPosition = Vector3.zero;
            meshParent.transform.localRotation = Quaternion.identity;

            Debug.LogError("MESH: CHILD SET");

            meshManager = meshParent.AddComponent<ARMeshManager>();
            // With no mesh prefab the method returns here, so the anchor manager, player changes,
            // passthrough, avatars, Set_Up and MixedRealityBegan are all skipped.
            if (meshPrefab == null)
            {
                Debug.LogError("YOU NEED TO SET A MESH PREFAB");
                return;
            }

         
            meshManager.normals = useNormals;

            meshManager.density = Tesselation;

            Debug.LogError("MESH: SETTINGS SET");

            // The manager takes a MeshFilter, so the filter is read from the prefab rather than
            // the prefab itself.
            MeshFilter meshFilter = meshPrefab.GetComponent <MeshFilter>();
            meshManager.meshPrefab =meshFilter;

            Debug.LogError("MESH: FILTER SET");
          
            // Runs after a one-second delay so the mesh manager has time to produce chunks.
            StartCoroutine(CollisionMeshSetter());
        }
        if(AttachAnchorManager)
        {
            anchorManager = LocalPlayerManager.GetInstance.gameObject.AddComponent<ARAnchorManager>();
        }
        

        LocalPlayerManager.GetInstance.DisablePlayerSnapTurn();
        LocalPlayerManager.GetInstance.DisableOtherKeyControls();
        // Name tags are hidden when RenderNametags is false.
        LocalPlayerManager.GetInstance.HideNameTags = !RenderNametags;

        LocalPlayerManager.GetInstance.aHPlayer.bodyCollider.enabled = !disablePlayerCollider;

        var jumpController = FindFirstObjectByType<JumpController>();
        if(jumpController)
        {
            // Zero jump power stops jumping in mixed reality; the controller is skipped if none is
            // in the scene.
            jumpController.JumpPower = 0;
        }

        if (autoSwitchToStanding)
        {
            LocalPlayerManager.GetInstance.SetForceStanding(LocalPlayerManager.ForceStandingReason.MixedReality, true);
        }

        // Passthrough starts after the managers and player changes are in place; its coroutine
        // then runs over the next frames.
        ToggleCameraPassthroughEffect(true);

        SetAvatars(RenderAvatars);

        Set_Up = true;

        MixedRealityBegan.Invoke();
    }

    void OnPermissionDenied(string permission)
    {
        Debug.LogWarning($"User denied permission for: {m_PermissionId}");
        // Logs the configured id but forwards the id given by the callback.
        m_PermissionDenied.Invoke(permission);
    }

    void OnPermissionGranted(string permission)
    {
        Debug.Log($"User granted permission for: {m_PermissionId}");
        m_PermissionGranted.Invoke(permission);
    }

    /// <summary>
    /// Moves the player onto Origin and zeroes the tracker offset rotation, so the room and the
    /// scene origin line up.
    /// </summary>
    public void RecenterPlayer()
    {
        LocalPlayerManager.GetInstance.ManualTeleportPlayer(Origin.transform);
        LocalPlayerManager.GetInstance.trackerOffsets.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Public entry for setup; exceptions are swallowed, so a failure shows only as Set_Up staying
    /// false.
    /// </summary>
    public void ManualMRSetup()
    {
        try
        {
            MixedRealitySetup();
        }
        catch
        {
        }
    }

    #region Visualizers
    /// <summary>
    /// Sets closeCull on every spawned network player: 0 when Toggle is true, 1000 when false. Null
    /// entries are skipped, and a missing local player, spawner or list makes it a no-op.
    /// </summary>
    public void SetAvatars(bool Toggle)
    {
        var localNetworkPlayer = LocalPlayerManager.NetworkPlayerRef;
        if (!localNetworkPlayer || !localNetworkPlayer.networkPlayerSpawner)
        {
            return;
        }
        var PlayerList = localNetworkPlayer.networkPlayerSpawner.NetworkPlayerList;
        if (PlayerList == null)
        {
            return;
        }

        var Dist = Toggle ? 0 : 1000;
        foreach (var networkPlayer in PlayerList.Values)
        {
            if (!networkPlayer)
            {
                continue;
            }
            networkPlayer.networkPlayerLOD.bodyCull.closeCull = Dist;
        }
    }

    /// <summary>
    /// Applies the current RenderAvatars choice to one player with the same 0 or 1000 closeCull
    /// values; null is ignored.
    /// </summary>
    public void SetAvatar(NetworkPlayer player)
    {
        if (!player)
        {
            return;
        }

        var Rend = RenderAvatars ? 0 : 1000;
        player.networkPlayerLOD.bodyCull.closeCull = Rend;

    }

 

    public void ToggleAvatars()
    {
        RenderAvatars = !RenderAvatars;
        SetAvatars(RenderAvatars);
    }
    #endregion

    #region Collider Mesh

    /// <summary>
    /// Waits one second, then for each AR mesh chunk makes an inflated copy for display and bakes
    /// the chunk's own mesh for physics. Each pass destroys the previous secondaryMesh, so only the
    /// last chunk's instance remains after the loop.
    /// </summary>
    IEnumerator CollisionMeshSetter()
    {
        Debug.LogError("MESH: CLEAN START");

        yield return new WaitForSeconds(1);


        foreach (var meshfilters in meshManager.meshes)
        {
            Debug.LogError("MESH: CHUNK FOUND");

            // Both variables read the same MeshFilter.mesh; the inflated result below is a new
            // mesh, so mainColMesh keeps the uninflated shape.
            Mesh originMesh = meshfilters.mesh;
            
            Mesh mainColMesh = meshfilters.mesh;


            if (secondaryMesh)
            {
                Destroy(secondaryMesh);
            }



            // Copy is pushed 0.0025 units along recalculated normals, e.g. a floor vertex at y = 0
            // with normal up moves to y = 0.0025.
            originMesh = InflateMeshByVertex(originMesh, 0.0025f, true, true, false);


            mainColMesh.Optimize();
            mainColMesh.RecalculateNormals();
            mainColMesh.RecalculateTangents();
            mainColMesh.RecalculateBounds();

            // Pre-bakes non-convex collision data for the mesh before the MeshCollider is given
            // it.
            Physics.BakeMesh(mainColMesh.GetEntityId(), false);

            secondaryMesh = GameObject.Instantiate(meshColPrefab);

            // Instance starts at the chunk's pose; Update keeps setting it to the chunk poses
            // afterwards.
            secondaryMesh.transform.position = meshfilters.transform.position;
            secondaryMesh.transform.rotation = meshfilters.transform.rotation;

            var meshCollider = secondaryMesh.GetComponent<MeshCollider>();
            var meshFilter = secondaryMesh.GetComponentInChildren<MeshFilter>();

            if (meshCollider)
            {
                meshCollider.sharedMesh = mainColMesh;
            }
            if (meshFilter)
            {
                meshFilter.mesh = originMesh;
            }

            Debug.LogError("MESH: COL SET");

           
        }
    }

    #endregion

    #region Boundary toggling
    /// <summary>
    /// Waits until both the anchor and camera subsystems report running, then three more seconds.
    /// Needs anchorManager to be set, which only happens when AttachAnchorManager was used during
    /// setup.
    /// </summary>
    private IEnumerator BoundaryToggleRoutine(bool toggle)
    {
        yield return new WaitUntil(() => anchorManager.subsystem.running);
        Debug.LogError("ANCHOR RUN");

        yield return new WaitUntil(() => cameraManager.subsystem.running);
        Debug.LogError("BACKGROUND RUN");


        yield return new WaitForSeconds(3);

    }

    public void ToggleBoundary(bool toggle)
    {
        StartCoroutine(BoundaryToggleRoutine(toggle));
    }
    #endregion
    private void Update()
    {
        // If setup throws before Set_Up is set, the condition stays true and setup is tried again
        // next frame.
        if (CurrentParent != transform.parent && !Set_Up && PerformAtReparent)
        {
            Debug.Log("SET UP MR");
            try
            {
                MixedRealitySetup();
            }
            catch
            {
            }

        }
        if (Set_Up)
        {
            UpdateNetworkPlayerAvatars();
        }

        // Sets the collision copy's pose from each chunk in turn, so the pose of the last chunk in
        // meshManager.meshes is the one that stays.
        if (meshManager && secondaryMesh)
        {
            var Trans = secondaryMesh.transform;
            foreach (var meshfilters in meshManager.meshes)
            {
                Trans.SetPositionAndRotation(meshfilters.transform.position, meshfilters.transform.rotation);
            }
        }

    }

    /// <summary>
    /// Resets the count to 0 when there is no player list, so the next list that appears is treated
    /// as a change.
    /// </summary>
    void UpdateNetworkPlayerAvatars()
    {
        var localNetworkPlayer = LocalPlayerManager.NetworkPlayerRef;

        if (!localNetworkPlayer || !localNetworkPlayer.networkPlayerSpawner)
        {
            PlayerCount = 0;
            return;
        }

        var PlayerList = localNetworkPlayer.networkPlayerSpawner.NetworkPlayerList;


        if (PlayerList == null)
        {
            PlayerCount = 0;
            return;
        }

        // Any change in size, whether from a join or a leave, triggers a single SetAvatar call.
        int Recount = PlayerList.Count;
        if (PlayerCount == Recount)
        {
            return;
        }

        PlayerCount = Recount;

        // Stays null for an empty list, which SetAvatar then ignores.
        NetworkPlayer Toggler = null;

        foreach (var networkPlayer in PlayerList.Values)
        {
            Toggler = networkPlayer; //we only want to nab the last player that joined
        }
        SetAvatar(Toggler);
    }

    #region Mesh Refining

    /// <summary>
    /// Moves every vertex by amount along its normal and keeps the shared vertices and submesh
    /// triangles. An empty vertex array returns src unchanged, and null returns null.
    /// </summary>
    public Mesh InflateMeshByVertex(Mesh src, float amount, bool recalcNormalsBefore = true, bool recalcNormalsAfter = true, bool inPlace = false)
    {
        if (src == null) { Debug.LogWarning("InflateMeshByVertex: src is null"); return null; }

        var verts = src.vertices;
        if (verts == null || verts.Length == 0) { Debug.LogWarning("InflateMeshByVertex: src has no vertices"); return src; }

        var normals = src.normals;
        // Normals are rebuilt on a temporary mesh when asked for or when they are missing or fewer
        // than the vertices, so src's own normals are left unchanged.
        if (recalcNormalsBefore || normals == null || normals.Length != verts.Length)
        {
            var tmp = new Mesh { indexFormat = src.indexFormat };
            tmp.vertices = verts;
            tmp.subMeshCount = src.subMeshCount;
            for (int i = 0; i < src.subMeshCount; i++)
                tmp.SetTriangles(src.GetTriangles(i), i, false);
            tmp.RecalculateNormals();
            normals = tmp.normals;
        }

        var displaced = new Vector3[verts.Length];
        for (int i = 0; i < verts.Length; i++)
            displaced[i] = verts[i] + normals[i] * amount;

        // When not in place, the result is a new dynamic mesh named after the source with
        // "_inflated_Vtx" added.
        Mesh dst = inPlace ? src : new Mesh { name = src.name + "_inflated_Vtx", indexFormat = src.indexFormat };
        if (!inPlace) dst.MarkDynamic();
        dst.Clear();

        dst.vertices = displaced;
        dst.subMeshCount = src.subMeshCount;
        for (int i = 0; i < src.subMeshCount; i++)
            dst.SetTriangles(src.GetTriangles(i), i, false);

        // Channels are copied from src; tangents are then recalculated, and any exception from
        // that is ignored.
        dst.uv = src.uv;
        dst.uv2 = src.uv2;
        dst.uv3 = src.uv3;
        dst.uv4 = src.uv4;
        dst.colors = src.colors;
        dst.tangents = src.tangents;

        if (recalcNormalsAfter) dst.RecalculateNormals();
        try { dst.RecalculateTangents(); } catch { }
        dst.RecalculateBounds();

        return dst;
    }

    /// <summary>
    /// Unwelds the mesh: each triangle gets its own three vertices, all offset by one normal, so
    /// faces move apart cleanly instead of sharing corners. Recalculates src's bounds first, so it
    /// changes src.
    /// </summary>
    public Mesh InflateMesh(Mesh src, float amount, bool useFaceNormal, bool flatShade, bool copyUV0, bool copyUV1, bool copyUV2, bool copyUV3, bool copyColors, bool copyTangents)
    {
        // Ensure accurate current bounds
        src.RecalculateBounds();

        var verts = src.vertices;
        var norms = src.normals;
        var tanArr = src.tangents;
        var uv0Arr = src.uv;
        var uv1Arr = src.uv2;
        var uv2Arr = src.uv3;
        var uv3Arr = src.uv4;
        var colArr = src.colors;
        int subCount = src.subMeshCount;

        // Count total triangles
        int totalTris = 0;
        for (int s = 0; s < subCount; s++)
            totalTris += src.GetTriangles(s).Length / 3;

        // Prepare output buffers
        int outVerts = totalTris * 3;
        var o_verts = new Vector3[outVerts];
        // Optional channels get buffers only when asked for and present in src; a null buffer
        // means that channel is skipped below.
        var o_norms = flatShade ? new Vector3[outVerts] : null;
        var o_tans = copyTangents && tanArr != null && tanArr.Length > 0 ? new Vector4[outVerts] : null;
        var o_uv0 = copyUV0 && uv0Arr != null && uv0Arr.Length > 0 ? new Vector2[outVerts] : null;
        var o_uv1 = copyUV1 && uv1Arr != null && uv1Arr.Length > 0 ? new Vector2[outVerts] : null;
        var o_uv2 = copyUV2 && uv2Arr != null && uv2Arr.Length > 0 ? new Vector2[outVerts] : null;
        var o_uv3 = copyUV3 && uv3Arr != null && uv3Arr.Length > 0 ? new Vector2[outVerts] : null;
        var o_cols = copyColors && colArr != null && colArr.Length > 0 ? new Color[outVerts] : null;

        // Allocate per-submesh index lists using the same counts as source so submesh count is preserved
        var subTrisLists = new List<int>[subCount];
        for (int s = 0; s < subCount; s++)
            subTrisLists[s] = new List<int>(src.GetTriangles(s).Length);

        int w = 0;
        for (int s = 0; s < subCount; s++)
        {
            var tris = src.GetTriangles(s);
            for (int t = 0; t < tris.Length; t += 3)
            {
                int i0 = tris[t + 0];
                int i1 = tris[t + 1];
                int i2 = tris[t + 2];

                Vector3 v0 = verts[i0];
                Vector3 v1 = verts[i1];
                Vector3 v2 = verts[i2];

                Vector3 n;
                // Face normal comes from the cross product, falling back to up for a degenerate
                // triangle whose cross product is near zero.
                if (useFaceNormal || norms == null || norms.Length == 0)
                {
                    n = Vector3.Cross(v1 - v0, v2 - v0).normalized;
                    if (n.sqrMagnitude < 1e-12f) n = Vector3.up;
                }
                else
                {
                    // Otherwise the three vertex normals are averaged; if they cancel out, the
                    // face normal and then up are used instead.
                    n = (norms[i0] + norms[i1] + norms[i2]) / 3f;
                    n.Normalize();
                    if (n.sqrMagnitude < 1e-12f)
                    {
                        n = Vector3.Cross(v1 - v0, v2 - v0).normalized;
                        if (n.sqrMagnitude < 1e-12f) n = Vector3.up;
                    }
                }

                var offset = n * amount;

                // w advances by 3 per triangle, so each triangle writes to indices w, w+1 and w+2
                // and its index list points at exactly those.
                int idx = w;
                o_verts[idx + 0] = v0 + offset;
                o_verts[idx + 1] = v1 + offset;
                o_verts[idx + 2] = v2 + offset;

                if (flatShade && o_norms != null)
                {
                    o_norms[idx + 0] = n;
                    o_norms[idx + 1] = n;
                    o_norms[idx + 2] = n;
                }

                if (o_tans != null)
                {
                    o_tans[idx + 0] = tanArr[i0];
                    o_tans[idx + 1] = tanArr[i1];
                    o_tans[idx + 2] = tanArr[i2];
                }

                if (o_uv0 != null)
                {
                    o_uv0[idx + 0] = uv0Arr[i0];
                    o_uv0[idx + 1] = uv0Arr[i1];
                    o_uv0[idx + 2] = uv0Arr[i2];
                }
                if (o_uv1 != null)
                {
                    o_uv1[idx + 0] = uv1Arr[i0];
                    o_uv1[idx + 1] = uv1Arr[i1];
                    o_uv1[idx + 2] = uv1Arr[i2];
                }
                if (o_uv2 != null)
                {
                    o_uv2[idx + 0] = uv2Arr[i0];
                    o_uv2[idx + 1] = uv2Arr[i1];
                    o_uv2[idx + 2] = uv2Arr[i2];
                }
                if (o_uv3 != null)
                {
                    o_uv3[idx + 0] = uv3Arr[i0];
                    o_uv3[idx + 1] = uv3Arr[i1];
                    o_uv3[idx + 2] = uv3Arr[i2];
                }

                if (o_cols != null)
                {
                    o_cols[idx + 0] = colArr[i0];
                    o_cols[idx + 1] = colArr[i1];
                    o_cols[idx + 2] = colArr[i2];
                }

                subTrisLists[s].Add(idx + 0);
                subTrisLists[s].Add(idx + 1);
                subTrisLists[s].Add(idx + 2);

                w += 3;
            }
        }

        // Create destination mesh
        var dst = new Mesh();
        // Index format widens past 65535 vertices, e.g. 21,846 triangles give 65,538 vertices and
        // need UInt32.
        dst.indexFormat = outVerts > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;

        dst.SetVertices(o_verts);
        if (o_uv0 != null) dst.SetUVs(0, new List<Vector2>(o_uv0));
        if (o_uv1 != null) dst.SetUVs(1, new List<Vector2>(o_uv1));
        if (o_uv2 != null) dst.SetUVs(2, new List<Vector2>(o_uv2));
        if (o_uv3 != null) dst.SetUVs(3, new List<Vector2>(o_uv3));
        if (o_cols != null) dst.SetColors(new List<Color>(o_cols));
        if (o_tans != null) dst.SetTangents(new List<Vector4>(o_tans));

        dst.subMeshCount = subCount;
        for (int s = 0; s < subCount; s++)
            dst.SetTriangles(subTrisLists[s], s, true);

        // Flat shading uses the stored face normals; otherwise normals are recalculated, and with
        // unwelded vertices that also gives per-face results.
        if (flatShade && o_norms != null)
            dst.SetNormals(new List<Vector3>(o_norms));
        else
            dst.RecalculateNormals();

        // Tangents are recalculated unless flat shading kept copied tangents.
        if (!flatShade || o_tans == null)
        {
            try { dst.RecalculateTangents(); } catch { }
        }

        dst.RecalculateBounds();
        return dst;
    }

    #endregion
}
