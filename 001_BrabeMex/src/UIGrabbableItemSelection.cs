/*
 * Per-item settings for a UI entry. When UIGrabbableSelectionGroup selects it, its Grabbable is
 * placed in the player's right hand using these offsets and its image is tinted.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Autohand;

// UI component: create/select item from UI by grabbing immediately
public class UIGrabbableItemSelection : MonoBehaviour
{
    public Image image;
    public Grabbable grabbable;         // Set directly in inspector
    public UnityEvent onSelect;
    public UnityEvent onDeselect;

    // Tuning: per-item grab offsets (match your preferred hand pose)
    [Header("Grab Offsets (Per Item)")]
    [Tooltip("Applied to the hand's target pose when this item is selected (in the computed hand rotation space).")]
    public Vector3 handPositionOffset = Vector3.zero;
    [Tooltip("Applied to the hand's target pose when this item is selected (degrees, applied after base rotation).")]
    public Vector3 handRotationOffsetEuler = Vector3.zero;

    /// <summary>
    /// Grabbable position is palm position plus handPositionOffset rotated by the camera-facing
    /// hand rotation, plus this offset rotated by the grabbable rotation.
    /// </summary>
    [Tooltip("Applied to the grabbable's target pose when this item is selected (in the computed grabbable rotation space).")]
    public Vector3 grabbablePositionOffset = Vector3.zero;
    [Tooltip("Applied to the grabbable's target pose when this item is selected (degrees, applied after base rotation).")]
    public Vector3 grabbableRotationOffsetEuler = Vector3.zero;

    /// <summary>
    /// Set by the group's Awake for each child item.
    /// </summary>
    [HideInInspector] public UIGrabbableSelectionGroup selectionGroup;
}
