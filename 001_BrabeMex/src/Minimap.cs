/*
 * Draws tracked objects as icons on a UI map and can zoom and rotate around one focus object.
 * MinimapRegister calls RegisterTrackedObject, UnregisterTrackedObject and TrackedObjectChanged
 * while this component is enabled, and each call creates, destroys or repositions an icon in
 * IconDictionary. Icons are children of the first child RectTransform, which scales for zoom and
 * pans and rotates to follow the focus. Zoom toggles run a scale coroutine, while the focus pan
 * and rotation ease in through zoomt each time the focus object reports a change.
 */
using SolreTix;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{
    [SerializeField] Vector2 mapSizeX = Vector2.one;
    [SerializeField] Vector2 mapSizeY = Vector2.one;
    /// <summary>
    /// Replaced in Awake by the map child's starting scale, which becomes the unzoomed size.
    /// </summary>
    Vector2 minimapSize = new Vector2(500, 500);
    [SerializeField] float zoomAmount = 2;

    Dictionary<TrackedObject, TrackedObjectIcon> IconDictionary = new Dictionary<TrackedObject, TrackedObjectIcon>();

    [SerializeField] TrackedObject focus;
    [SerializeField] bool zoom;
    public bool Zoom 
    { 
        get => zoom; 
        set 
        {
            // Setting the current value does nothing; otherwise any running zoom coroutine is
            // stopped before the opposite one starts, and zoomt restarts at zero.
            if (value == zoom)
                return;

            zoomt = 0;

            if(value)
            {
                if (zoomRoutine != null)
                    StopCoroutine(zoomRoutine);

                zoomRoutine = StartCoroutine(ZoomIn());
            }
            else
            {
                if(zoomRoutine != null)
                    StopCoroutine(zoomRoutine);

                zoomRoutine = StartCoroutine(ZoomOut());
            }
            zoom = value;
        } 
    }

    /// <summary>
    /// Blend factor for the focus pan and rotation, stepped by 0.1 on each focus update after a
    /// zoom change, up to 1.
    /// </summary>
    float zoomt = 0;

    Coroutine zoomRoutine;

    private IEnumerator ZoomIn()
    {
        // t grows 0.1 per frame, so the scale reaches the target in about ten frames; it starts
        // from the current scale, so an interrupted zoom continues smoothly.
        float t = 0;
        var oSize = mapRect.localScale;
        var nSize = minimapSize * zoomAmount;
        while (t < 1)
        {
            t += 0.1f;
            mapRect.localScale = Vector2.Lerp(oSize, nSize, t);
            yield return null;
        }

        zoomRoutine = null;
    }
    
    private IEnumerator ZoomOut()
    {
        float t = 0;
        var oSize = mapRect.localScale;
        var nSize = minimapSize;
        while (t < 1)
        {
            t += 0.1f;
            mapRect.localScale = Vector2.Lerp(oSize, nSize, t);
            yield return null;
        }

        zoomRoutine = null;
    }

    public Vector2 MapSizeX => mapSizeX;
    public Vector2 MapSizeY => mapSizeY;


    RectTransform mapRect;
    RectTransform rect;

    private void Awake()
    {
        // The map content must be the first child and a RectTransform.
        mapRect = transform.GetChild(0) as RectTransform;
        rect = transform as RectTransform;

        minimapSize = mapRect.localScale;

        // A zoom serialized as on bypasses the setter, so the zoom-in is started here directly.
        if (Zoom)
            zoomRoutine = StartCoroutine(ZoomIn());
    }

    void OnEnable()
    {
        MinimapRegister.RegisterMiniMap(this);
    }

    void OnDisable()
    {
        MinimapRegister.UnregisterMinimap(this);
    }

    public void TrackedObjectChanged(TrackedObject trackedObject)
    {
        // The object must already be registered with this minimap, or the dictionary indexer
        // throws.
        UpdateTrackedIcon(IconDictionary[trackedObject]);
    }

    private void UpdateTrackedIcon(TrackedObjectIcon icon)
    {
        Vector2 normalizedpos;

        // World X and Z, passed through NormalizeBetween with the mapSizeX and mapSizeY ranges,
        // give an anchor point; equal min and max anchors pin the icon to a point.
        normalizedpos = new Vector2(icon.trackedObject.transform.position.x.NormalizeBetween(mapSizeX.x, mapSizeX.y),
                                    icon.trackedObject.transform.position.z.NormalizeBetween(mapSizeY.x, mapSizeY.y));

        icon.rectTransform.anchorMin = normalizedpos;
        icon.rectTransform.anchorMax = normalizedpos;

        if(icon.trackedObject == focus)
        {
            if (Zoom)
            {
                // Map rotation eases toward the focus's yaw by zoomt, so each update closes more
                // of the gap.
                rect.localEulerAngles = Vector3.Lerp(rect.localEulerAngles, new Vector3(0, 0, icon.trackedObject.transform.eulerAngles.y), zoomt);
                // Target anchor mirrors the focus offset around the centre and scales it by
                // zoomAmount: focus at (0.7, 0.5) with zoomAmount 2 gives (0.5, 0.5) + (-0.2, 0) *
                // 2 = (0.1, 0.5).
                normalizedpos = Vector2.Lerp(mapRect.anchorMin, new Vector2(0.5f, 0.5f) + (new Vector2(0.5f, 0.5f) - normalizedpos) * zoomAmount, zoomt);
                mapRect.anchorMin = normalizedpos;
                mapRect.anchorMax = normalizedpos;
            }
            else
            {
                rect.localEulerAngles = Vector3.Lerp(rect.localEulerAngles, Vector3.zero, zoomt);
                normalizedpos = Vector2.Lerp(mapRect.anchorMin, new Vector2(0.5f, 0.5f), zoomt);
                mapRect.anchorMin = normalizedpos;
                mapRect.anchorMax = normalizedpos;
            }

            // Advanced only on focus updates, so the pan finishes after ten changes of the focus
            // object.
            zoomt = Mathf.Clamp01(zoomt + 0.1f);
        }

        // Icon size follows the object's world X scale.
        icon.rectTransform.sizeDelta = icon.trackedObject.iconSize * icon.trackedObject.transform.lossyScale.x;

        //Icons will always face up
        icon.rectTransform.localEulerAngles = new Vector3(0, 0, -icon.trackedObject.transform.eulerAngles.y);
    }

    public void RegisterTrackedObject(TrackedObject trackedObject)
    {
        // Duplicates are ignored, which keeps a replayed registration from MinimapRegister
        // harmless.
        if (IconDictionary.ContainsKey(trackedObject))
            return;

        TrackedObjectIcon icon = new TrackedObjectIcon(trackedObject);
        // Parented with local values kept, then positioned before it is added to the dictionary.
        icon.rectTransform.SetParent(mapRect, false);
        UpdateTrackedIcon(icon);

        IconDictionary.Add(trackedObject, icon);
    }

    public void UnregisterTrackedObject(TrackedObject trackedObject)
    {
        TrackedObjectIcon trackedObjectIcon;
        // Unknown objects are ignored; a known icon's GameObject is destroyed once it is removed.
        if(IconDictionary.TryGetValue(trackedObject, out trackedObjectIcon))
        {
            IconDictionary.Remove(trackedObject);
            trackedObjectIcon.SelfDestruct();
        }
    }

    /// <summary>
    /// NaughtyAttributes shows this as an inspector button.
    /// </summary>
    [Button("ToggleZoom")]
    public void ToggleZoom() => Zoom = !Zoom;
}
