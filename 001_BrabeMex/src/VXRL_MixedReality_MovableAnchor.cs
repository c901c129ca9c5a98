/*
 * Keeps a group of content attached to an AR anchor that can be moved and optionally restored in a
 * later session. MoveAnchor replaces the anchor with a new one at a given pose and carries the
 * content over. When it is not loading, it also stores that pose in PlayerPrefs, relative to
 * floorPlane and keyed by the active scene name. LoadAnchorData waits for planesSet, reads the
 * pose back and hands it to MoveAnchor with Loading set. Nothing moves until the setup component
 * reports Set_Up.
 */
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using UnityEngine.SceneManagement;

public class VXRL_MixedReality_MovableAnchor : MonoBehaviour
{
    [SerializeField]
    private ARAnchor anchor;

    [SerializeField]
    private VXRL_MixedRealitySetterUpper VXRL_MRManager;

    [SerializeField, Header("Children of the Anchor to be taken out and then placed back in later.")]
    private Transform anchorContents;

    [Header("Will the Anchor save its position to local memory?")]
    public bool Persistent = true;

    /// <summary>
    /// Gates LoadAnchorData, which checks it once per frame before reading any stored pose.
    /// </summary>
    bool planesSet;

    /// <summary>
    /// Reference frame for stored poses. Save and load must see this plane in the same place for a
    /// loaded anchor to land where it was saved.
    /// </summary>
    ARPlane floorPlane;

    private void OnEnable()
    {
    }

    /// <summary>
    /// rawPos and rawRot are plane-local when Loading is true and world space otherwise. Example:
    /// with floorPlane at (0, 0, 2) and no rotation or scale, a world pose at (1, 0, 3) is saved as
    /// (1, 0, 1), and loading (1, 0, 1) puts the anchor back at (1, 0, 3).
    /// </summary>
    public void MoveAnchor(Vector3 rawPos, Quaternion rawRot, bool Loading)
    {
        Debug.Log("VXRL MOVE ANCHOR START");

        // A call made before setup, including one from LoadAnchorData, is dropped, not queued.
        if (!VXRL_MRManager.Set_Up)
        {
            return;
        }

        Debug.Log("VXRL SET UP");

        //unparent anchor contents before removing anchor
        anchorContents.parent = null;
        Debug.Log("VXRL UNPARENT");

        //remove whatever anchor is there already
        if (anchor != null)
        {
            // Destroying a GameObject also destroys its children, which is why the contents were
            // detached just before this.
            Destroy(anchor.gameObject);
        }
        Debug.Log("VXRL KILL ANCHOR");

        //make a new anchor root
        var anchorRoot = new GameObject("ARAnchor_ROOT");

        if (Loading)
        {
            Vector3 plannedWorldpos = floorPlane.transform.TransformPoint(rawPos);
            Quaternion plannedWorldrot = floorPlane.transform.rotation * rawRot;

            anchorRoot.transform.SetPositionAndRotation(plannedWorldpos, plannedWorldrot);
        }
        else
        {
            anchorRoot.transform.SetPositionAndRotation(rawPos, rawRot);

            Vector3 planLocalvec = floorPlane.transform.InverseTransformPoint(rawPos);
            Quaternion planLocalrot = Quaternion.Inverse(floorPlane.transform.rotation) * rawRot;

            if (Persistent)
            {
                SaveAnchorData(planLocalvec, planLocalrot);
            }
        }

        anchor = anchorRoot.AddComponent<ARAnchor>();

        Debug.Log("VXRL SET ANCHOR " + anchor?.ToString());

        if (anchor != null)
        {
            Debug.Log("Anchor moved to new position: " + rawPos.ToString());
        }

        //re-parent anchor contents to root
        anchorContents.parent = anchor.transform;
        // Zeroing the local pose puts the contents exactly on the anchor, whatever pose they had
        // while detached.
        anchorContents.localPosition = Vector3.zero;
        anchorContents.localRotation = Quaternion.identity;
        Debug.Log("VXRL REPARENT");
    }

    /// <summary>
    /// Writes seven floats: position, then quaternion x, y, z, w. Every key starts with the scene
    /// name, so each scene keeps one pose and a new save overwrites the old one.
    /// </summary>
    public void SaveAnchorData(Vector3 lockPointPos, Quaternion lockPointRot)
    {
        string scene = SceneManager.GetActiveScene().name;

        PlayerPrefs.SetFloat(scene + "_CenterX", lockPointPos.x);
        PlayerPrefs.SetFloat(scene + "_CenterY", lockPointPos.y);
        PlayerPrefs.SetFloat(scene + "_CenterZ", lockPointPos.z);

        PlayerPrefs.SetFloat(scene + "_CenterRotX", lockPointRot.x);
        PlayerPrefs.SetFloat(scene + "_CenterRotY", lockPointRot.y);
        PlayerPrefs.SetFloat(scene + "_CenterRotZ", lockPointRot.z);
        PlayerPrefs.SetFloat(scene + "_CenterRotW", lockPointRot.w);

        PlayerPrefs.Save();

        Debug.Log("VXRL COORDINATES SAVED " + lockPointPos.ToString()+" "+ lockPointRot.ToString());
        Debug.Log("VXRL MR ANCHOR SET FOR " + scene);
    }

    public async void LoadAnchorData()
    {
        if (!Persistent)
        {
            return;
        }

        string scene = SceneManager.GetActiveScene().name;

        // Only _CenterX is checked; the other six keys are assumed to have been written by the
        // same SaveAnchorData call.
        if (PlayerPrefs.HasKey(scene + "_CenterX"))
        {
            Debug.Log("VXRL ATTEMPT LOAD MR ANCHOR "+ scene);
            // Polls once per frame with no time limit, so the load waits as long as planesSet
            // stays false.
            while (!planesSet)
            {
                await Awaitable.NextFrameAsync();
            }

            float posX = PlayerPrefs.GetFloat(scene + "_CenterX");
            float posY = PlayerPrefs.GetFloat(scene + "_CenterY");
            float posZ = PlayerPrefs.GetFloat(scene + "_CenterZ");
            Vector3 lockPointPos = new Vector3(posX, posY, posZ);

            float rotX = PlayerPrefs.GetFloat(scene + "_CenterRotX");
            float rotY = PlayerPrefs.GetFloat(scene + "_CenterRotY");
            float rotZ = PlayerPrefs.GetFloat(scene + "_CenterRotZ");
            float rotW = PlayerPrefs.GetFloat(scene + "_CenterRotW");
            Quaternion lockPointRot = new Quaternion(rotX, rotY, rotZ, rotW);

            Debug.Log("VXRL INITIAL COORDINATES LOADED " + lockPointPos.ToString() + " " + lockPointRot.ToString());
            MoveAnchor(lockPointPos, lockPointRot, true);
            Debug.Log("VXRL MR ANCHOR LOADED FOR " + scene);
        }


    }

    private ARPlane GetFirstDetectedPlane()
    {
        foreach (ARPlane plane in VXRL_MRManager.planeManager.trackables)
        {
            return plane;
        }

        return null;
    }

    private ARPlane GetFloorPlane()
    {
        // Returns the first plane, in enumeration order, whose classification is exactly Floor,
        // and null if none matches.
        foreach (ARPlane plane in VXRL_MRManager.planeManager.trackables)
        {
            if (plane.classification == PlaneClassification.Floor)
            {
                return plane;
            }
        }

        return null;
    }

    private ARPlane FindPlaneById(string planeId)
    {
        foreach (ARPlane plane in VXRL_MRManager.planeManager.trackables)
        {
            Debug.Log("VXRL COMPARE " + plane.trackableId.ToString() + " AND " + planeId);

            if (plane.trackableId.ToString() == planeId)
            {
                Debug.Log("VXRL PLANE FOUND TO LOAD " + planeId);
                return plane;
            }
        }

        return null; // Return null if no plane is found with the given ID
    }

    private Vector3 GetPlanePosition(TrackableId planeId)
    {
        foreach (ARPlane plane in VXRL_MRManager.planeManager.trackables)
        {
            if (plane.trackableId == planeId)
            {
                return plane.center;
            }
        }
        return Vector3.zero; // Default to Vector3.zero if the plane is not found
    }

    private Vector3 CalculateOffset(Transform reference, Vector3 point)
    {
        // The vector runs from point toward reference. Its dot products with reference's unit axes
        // give that offset in reference's local axes, returned as (right, up, forward). Example:
        // an unrotated reference at the origin with point (1, 0, 0) gives (-1, 0, 0).
        Vector3 localPoint = reference.position - point;

        // Get the relative position in local coordinates
        float forwardOffset = Vector3.Dot(localPoint, reference.forward);
        float rightOffset = Vector3.Dot(localPoint, reference.right);
        float upOffset = Vector3.Dot(localPoint, reference.up);

        return new Vector3(rightOffset, upOffset, forwardOffset);
    }
}
