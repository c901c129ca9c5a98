/*
 * Lets the user put scene objects onto AR planes of one chosen classification. PopulateList waits
 * a short delay and clears earlier results. Then, for each matching plane, it spawns the selection
 * interface at one edge and fills it with one button per PlaceableGroup. A button is disabled when
 * the plane is smaller than the group's required surface. Clicking it moves that group's existing
 * object onto a PlacePoint child of the plane, and any object already there is sent back to
 * storagePoint.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.XR;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using UnityEngine.XR.Management;
using TMPro;

[System.Serializable]
public class PlaceableGroup
{
    [Header("Object to place onto the surface")]
    public GameObject Prefab;
    public UnityEvent<GameObject> PlaceObject;

    [Header("Object to place onto the surface")]
    public string Name = "OBJECT";

    [Header("The minimum surface area required to place this object")]
    public Vector2 surfaceDimensions = new Vector2(0.5f, 0.5f);
}

public class VXRL_Mixed_Reality_PrefabPlacer : MonoBehaviour
{
    XRInputSubsystem xrInputSubsystem;

    
    /// <summary>
    /// Reads MR_Setup.planeManager on every access, so it follows whichever manager that component
    /// holds at the time.
    /// </summary>
    ARPlaneManager arPlaneManager
    {
        get { 
            return MR_Setup.planeManager; 
        }
    }

    [Header("This designates valid Planes based on classification")]
    public PlaneClassifications ClassType;

    [Tooltip("Which edge center to use.")]
    public Edge edge = Edge.Bottom;

    public List<PlaceableGroup> placeableObjects = new List<PlaceableGroup>();

    [SerializeField]
    private VXRL_MixedRealitySetterUpper MR_Setup;

    [SerializeField, Header("This will attach itself to each valid surface. This should be a UI of some kind to allow users to select an object to place.")]
    private GameObject selectionInterface;

    [SerializeField, Header("This is the interactive object that dictates the placement of objects.")]
    private Button placementButton;

    [SerializeField, Header("This is the root of where each instantiated placementButton goes.")]
    private Transform uiButtonRoot;

    [SerializeField, Header("Optional text to tell the interface what the object to place is, by name")]
    private TextMeshPro uiButtonLabel;

    [SerializeField]
    private TextMeshProUGUI uiButtonLabel2D;

    [SerializeField]
    private Vector3 uiOffset;

    [SerializeField]
    private bool autoSetToStorage = false;

    [Header("The original place where this started. When it is taken away from a surface, it goes back here.")]
    public Transform storagePoint;


    /// <summary>
    /// Ids of the planes that matched ClassType in the latest population pass.
    /// </summary>
    private List<TrackableId> validTrackableIDs = new List<TrackableId>();

    /// <summary>
    /// Interfaces spawned by the latest pass, kept so that the next pass can destroy them.
    /// </summary>
    private List<GameObject> spawnedInterfaces = new List<GameObject>();

    public void PopulateList()
    {
        StartCoroutine(DelayedListPopulate());
    }

    IEnumerator DelayedListPopulate()
    {
        // Trackables are read 0.25 s after the call. Each call clears the id list and removes
        // interfaces from earlier calls, so each plane holds one interface.
        yield return new WaitForSeconds(0.25f);

        validTrackableIDs.Clear();
        foreach (GameObject oldInterface in spawnedInterfaces)
        {
            if (oldInterface != null)
            {
                // Detaching takes the old interface out of the plane right away, since Destroy
                // only takes effect at the end of the frame. Otherwise the name lookup in
                // PopulateButtons during this same pass could still find the old button root.
                oldInterface.transform.SetParent(null);
                Destroy(oldInterface);
            }
        }
        spawnedInterfaces.Clear();

        foreach (ARPlane item in arPlaneManager.trackables)
        {
            Debug.Log("MR_: LOOKING AT " + item.trackableId.ToString() + " OF TYPE " + item.classifications.ToString());
            // This is exact equality, so a plane whose classifications value differs in any way,
            // including extra values, is skipped.
            if (ClassType == item.classifications)
            {
                validTrackableIDs.Add(item.trackableId);
                Debug.Log("MR_: TYPE = " + item.classifications.ToString() + " OF ID " + item.trackableId.ToString());
                PlaceInterface(uiOffset, item);
            }
        }
    }

    private void PlaceInterface(Vector3 offset, ARPlane UIParent)
    {
        Debug.Log("MR_: PLACE INTERFACE AT " + UIParent.trackableId.ToString());
        var selectionInt = Instantiate(selectionInterface, UIParent.transform);
        spawnedInterfaces.Add(selectionInt);
        
        selectionInt.transform.localPosition = Vector3.zero;
        // Finds the chosen edge's midpoint in world space and converts it to the plane's local
        // space. uiOffset is added after that conversion, so it is measured along the plane's
        // local axes.
        selectionInt.transform.localPosition = UIParent.transform.InverseTransformPoint(GetEdgeCenter(UIParent.transform, UIParent.size, edge)) + offset;
        selectionInt.transform.rotation = UIParent.transform.rotation; // Align with the plane
        Debug.Log("MR_: PLACED INTERFACE");
        PopulateButtons(UIParent);
    }

    void PopulateButtons(ARPlane incomingPlane)
    {
        foreach (var item in placeableObjects)
        {
            Debug.Log("MR_: ADDING BUTTON " + item.Prefab);
            // Finds the button container by the name of uiButtonRoot among the plane's children.
            // The spawned selection interface therefore has to contain an object with that name.
            GameObject buttonRoot = incomingPlane.gameObject.GetNamedChild(uiButtonRoot.name);
            Button newButton = Instantiate(placementButton, buttonRoot.transform);
            newButton.gameObject.SetActive(true);


            if (uiButtonLabel != null)
            {
                // uiButtonLabel only switches this on; the text is written to the first
                // TextMeshPro inside the new button. Example: Name "TABLE" with (0.5, 0.5) reads
                // "TABLE", then "(0.5 x 0.5 Meters)" on a second line.
                newButton.GetComponentInChildren<TextMeshPro>().text = item.Name + "\n(" + item.surfaceDimensions.x + " x " + item.surfaceDimensions.y + " Meters)";
            }

            if(uiButtonLabel2D != null)
            {
                newButton.GetComponentInChildren<TextMeshProUGUI>().text = item.Name + "\n(" + item.surfaceDimensions.x + " x " + item.surfaceDimensions.y + " Meters)";
            }

            if (!ValidSurface(incomingPlane.size, item.surfaceDimensions))
            {
                newButton.interactable = false;
            }

            // The lambda captures this iteration's item and the plane, so each button places its
            // own group on its own plane. A disabled button keeps its listener but cannot be
            // clicked.
            newButton.onClick.AddListener(() => PlacePrefab(item, incomingPlane));
        }
    }

    /// <summary>
    /// Each plane keeps placed objects under a single PlacePoint child, created at the plane's
    /// origin on first use.
    /// </summary>
    public void PlacePrefab(PlaceableGroup ObjectToPlace, ARPlane PlaneToPlaceOn)
    {
        GameObject placedHere;

        if (!PlaneToPlaceOn.gameObject.GetNamedChild("PlacePoint"))
        {
            placedHere = new GameObject("PlacePoint");
            placedHere.transform.parent = PlaneToPlaceOn.transform;
            placedHere.transform.localPosition = Vector3.zero;
            placedHere.transform.localRotation = Quaternion.identity;
            Debug.Log("MR_: MAKE" + placedHere.name + " IN " + PlaneToPlaceOn.trackableId.ToString());
        }
        else
        {
            placedHere = PlaneToPlaceOn.gameObject.GetNamedChild("PlacePoint");
            Debug.Log("MR_: " + PlaneToPlaceOn.trackableId.ToString() + " ALREADY HAS PLACE POINT");
            if (placedHere.transform.childCount > 0)
            {
                Debug.Log("MR_: " + PlaneToPlaceOn.trackableId.ToString() + " ALREADY HAS SOMETHING IN IT. GET IT OUT.");
                // Only the first child is sent back to storage before the new object is attached.
                SetToOriginalPoint(placedHere.transform.GetChild(0).gameObject);
            }
        }

        Debug.Log("MR_: PLACE START");

        // The Prefab object itself is reparented, so placing it on one plane takes it off any
        // plane it was on before.
        ObjectToPlace.Prefab.transform.parent = placedHere.transform;
        ObjectToPlace.Prefab.transform.localPosition = Vector3.zero;
        ObjectToPlace.Prefab.transform.localRotation = Quaternion.identity;

        Debug.Log("MR_: PLACE SUCCESS. PLACING " + ObjectToPlace + " ON " + PlaneToPlaceOn.trackableId.ToString());

        ObjectToPlace.PlaceObject.Invoke(ObjectToPlace.Prefab);
    }

    private void SetToOriginalPoint(PlaceableGroup item)
    {
        item.Prefab.transform.parent = null;
        // Without storagePoint the object goes to the world origin; its rotation is left unchanged
        // in both cases.
        if (storagePoint == null)
        {
            item.Prefab.transform.position = Vector3.zero;
        }
        else
        {
            item.Prefab.transform.position = storagePoint.position;
        }
    }

    private void SetToOriginalPoint(GameObject item)
    {
        item.transform.parent = null;
        if (storagePoint == null)
        {
            item.transform.position = Vector3.zero;
        }
        else
        {
            item.transform.position = storagePoint.position;
        }
    }

    public void SetToOriginalPoints()
    {
        foreach (PlaceableGroup item in placeableObjects)
        {
            item.Prefab.transform.parent = null;
            if (storagePoint == null)
            {
                item.Prefab.transform.position = Vector3.zero;
            }
            else
            {
                item.Prefab.transform.position = storagePoint.position;
            }
        }
    }

    void OnEnable()
    {
        // Any exception during the subsystem lookup, such as one from a missing active loader, is
        // swallowed. xrInputSubsystem then stays null and no handler is subscribed.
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
        catch { }

        if (autoSetToStorage)
        {
            SetToOriginalPoints();
        }
    }

    private void XrInputSubsystem_trackingOriginUpdated(XRInputSubsystem obj)
    {
        Debug.Log("MR_: RECENTER");
    }

    void OnDisable()
    {
        if (xrInputSubsystem != null)
        {
            xrInputSubsystem.trackingOriginUpdated -= XrInputSubsystem_trackingOriginUpdated;
        }
    }

    /// <summary>
    /// Both plane dimensions must reach the required ones on the same axes; no rotated fit is
    /// tried. Example: a (1.2, 0.4) plane fails a (0.5, 0.5) requirement because 0.4 &lt; 0.5.
    /// </summary>
    private bool ValidSurface(Vector2 surfaceSize, Vector2 surfaceBounds)
    {
        Debug.Log("MR_: SURFACE: " + surfaceSize.ToString() + " WITH VALID BOUNDS: " + surfaceBounds.ToString());
        if (surfaceSize.x >= surfaceBounds.x && surfaceSize.y >= surfaceBounds.y)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// size.x runs along the plane's right axis and size.y along its forward axis. Example: size
    /// (2, 1) with Edge.Bottom gives the center minus 0.5 along forward, and Edge.Right gives the
    /// center plus 1 along right.
    /// </summary>
    Vector3 GetEdgeCenter(Transform surfaceCenter, Vector2 size, Edge edge)
    {
        Vector3 center = surfaceCenter.position;
        Vector3 right = surfaceCenter.right;
        Vector3 forward = surfaceCenter.forward;

        float halfWidth = size.x * 0.5f;
        float halfHeight = size.y * 0.5f;

        switch (edge)
        {
            case Edge.Top:
                return center + forward * halfHeight; // Move up to the top edge
            case Edge.Bottom:
                return center - forward * halfHeight; // Move down to the bottom edge
            case Edge.Left:
                return center - right * halfWidth; // Move left to the left edge
            case Edge.Right:
                return center + right * halfWidth; // Move right to the right edge
            default:
                return center; // Fallback to the center
        }
    }
}
