/*
 * Scatters a list of transforms around a saved baseline from inspector buttons.
 * SaveInitialTransforms snapshots world position, rotation and local scale into an in-memory
 * dictionary, Randomize adds random offsets to those saved values, and LoadOldTransforms puts the
 * saved values back. Since offsets are always added to the snapshot and not to the current
 * transform, repeated Randomize calls do not drift. Randomize and LoadOldTransforms do nothing
 * until a snapshot has been taken.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class RandomizeTransforms : MonoBehaviour
{
    [SerializeField] private Transform[] transforms;
    
    [SerializeField, Header("Position")] private Vector2 xPosRange;
    [SerializeField] private Vector2 yPosRange;
    [SerializeField] private Vector2 zPosRange;
    
    [SerializeField, Header("Rotation")] private Vector2 xRotRange;
    [SerializeField] private Vector2 yRotRange;
    [SerializeField] private Vector2 zRotRange;

    /// <summary>
    /// When set, one uniform offset from scaleRange is used; ShowIf and HideIf only change which
    /// range fields the inspector shows.
    /// </summary>
    [SerializeField] private bool constrainScale;
    [SerializeField, ShowIf("constrainScale")] private Vector2 scaleRange;
    [SerializeField, Header("Scale"), HideIf("constrainScale")] private Vector2 xScaleRange;
    [SerializeField, HideIf("constrainScale")] private Vector2 yScaleRange;
    [SerializeField, HideIf("constrainScale")] private Vector2 zScaleRange;
    
    private Dictionary<Transform, TransformWrapper> savedTransforms = new();

    [Button]
    private void LoadOldTransforms()
    {
        foreach (var pair in savedTransforms)
        {
            pair.Key.position = pair.Value.Position;
            // The saved rotation is rebuilt from its Euler angles, the same form Randomize adds
            // its offsets to.
            pair.Key.rotation  = Quaternion.Euler(pair.Value.Rotation.eulerAngles);
            pair.Key.localScale = pair.Value.Scale;
        }
    }
    
    [Button]
    private void SaveInitialTransforms()
    {
        // Clearing first makes each save replace the old snapshot; a transform listed twice in the
        // array makes Dictionary.Add throw.
        savedTransforms.Clear();
        foreach (var t in transforms)
        {
            savedTransforms.Add(t, new(t.position, t.rotation, t.localScale));
        }
    }
    
    [Button]
    public void Randomize()
    {
        foreach (var pair in savedTransforms)
        {
            // Float Random.Range includes both ends, so a saved x of 2 with xPosRange (-0.5, 0.5)
            // lands anywhere from 1.5 to 2.5.
            pair.Key.position = pair.Value.Position + new Vector3(Random.Range(xPosRange.x, xPosRange.y), Random.Range(yPosRange.x, yPosRange.y), Random.Range(zPosRange.x, zPosRange.y));
            // Offsets are degrees added per axis to the saved Euler angles, e.g. saved y 90 with
            // yRotRange (0, 30) gives 90 to 120.
            pair.Key.rotation = Quaternion.Euler(pair.Value.Rotation.eulerAngles + new Vector3(Random.Range(xRotRange.x, xRotRange.y), Random.Range(yRotRange.x, yRotRange.y), Random.Range(zRotRange.x, zRotRange.y)));
            
            if (constrainScale)
            {
                // One value shared by all axes keeps proportions: saved (1, 1, 1) with scaleRange
                // (0, 0.2) might give (1.1, 1.1, 1.1).
                pair.Key.localScale = pair.Value.Scale + Vector3.one * Random.Range(scaleRange.x, scaleRange.y);
            }
            else
            {
                // Each axis draws its own offset, so proportions can change; offsets are added,
                // not multiplied.
                pair.Key.localScale = pair.Value.Scale + new Vector3(Random.Range(xScaleRange.x, xScaleRange.y), Random.Range(yScaleRange.x, yScaleRange.y), Random.Range(zScaleRange.x, zScaleRange.y));
            }
        }
    }
}
