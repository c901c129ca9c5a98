/*
 * Rebuilds drawn pen lines under this object from a parallel-array payload received through the
 * selection bubble stream, and returns that same payload when asked to write. SetLines accepts
 * only the first payload whose arrays are all present, long enough, and whose position counts fit
 * the flat position array. That payload is kept, and any later one is ignored. Each line gets its
 * own child LineRenderer with start and end colours, opacity, width and a material chosen from its
 * blend mode. FlattenedList joins per-line position arrays into the same flat layout that SetLines
 * slices by position count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CreatorSpace;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using BrabeMex.Misc;
using Debug = UnityEngine.Debug;


public class SpawnablePenLinesContainer : MonoBehaviour, SelectionBubble.IPeer
{
    public List<LineRenderer> Lines;
    public Material DefaultRenderMat;
    public Material AdditiveRenderMat;
    public float DefaultWidth;

    /// <summary>
    /// The accepted payload, which StreamWrite returns; null until SetLines succeeds.
    /// </summary>
    object[] stream = null;
    
    void Start()
    {
        SelectionBubble.OnBubbleReady(gameObject, bubble => {
            (this as SelectionBubble.IPeer).RegisterPeer();
        });
    }

    void SetLines(object[] incomingData)
    {
        // Lines are built at most once.
        if (stream != null)
        {
            return;
        }

        // Indices 0–8 are required: start r, g, b, end r, g, b, widths, per-line position counts
        // and flat positions. Index 9 (opacities) and index 10 (blend modes) are optional.
        if (incomingData.Length < 9)
        {
            return;
        }
        
        float[] rs = incomingData[0] as float[];
        float[] gs = incomingData[1] as float[];
        float[] bs = incomingData[2] as float[];
        float[] end_rs = incomingData[3] as float[];
        float[] end_gs = incomingData[4] as float[];
        float[] end_bs = incomingData[5] as float[];
        float[] widths = incomingData[6] as float[];
        int[] poscounts = incomingData[7] as int[];
        Vector3[] vecPoss = incomingData[8] as Vector3[];

        if (rs == null || gs == null || bs == null || end_rs == null || end_gs == null || end_bs == null ||
            widths == null || poscounts == null || vecPoss == null)
        {
            return;
        }

        // The line count comes from the red array; the other per-line arrays may be longer but not
        // shorter.
        int lineCount = rs.Length;
        if (gs.Length < lineCount || bs.Length < lineCount || end_rs.Length < lineCount || end_gs.Length < lineCount ||
            end_bs.Length < lineCount || widths.Length < lineCount || poscounts.Length < lineCount)
        {
            return;
        }

        // Summed as a long so the total cannot overflow before the comparison, and any negative
        // count rejects the whole payload. For example, counts {3, 2} need at least 5 positions.
        long totalPositions = 0;
        for (int i = 0; i < lineCount; i++)
        {
            if (poscounts[i] < 0)
            {
                return;
            }
            totalPositions += poscounts[i];
        }

        if (totalPositions > vecPoss.Length)
        {
            return;
        }

        // Stored only after every check passes, so a rejected payload still lets a later one be
        // accepted.
        stream = incomingData;
        
        float[] opacities = (incomingData.Length > 9) ? incomingData[9] as float[] : null;
        int[] blendModes = (incomingData.Length > 10) ? incomingData[10] as int[] : null;
        
        int globalPos = 0;

        for (int i = 0; i < lineCount; i++)
        {
            // Names continue numbering from the current count in Lines.
            GameObject line_ = new GameObject("PenLine_" + Lines.Count);
            
            LineRenderer penLine = line_.AddComponent<LineRenderer>();
            var scaler = line_.AddComponent<ScaleLineWithParent>();
            
            line_.transform.parent = this.transform;
            // The child sits at identity under this transform, and its positions are local to it.
            line_.transform.localPosition = Vector3.zero;
            line_.transform.localRotation = Quaternion.identity;
            line_.transform.localScale = Vector3.one;
            
            penLine.useWorldSpace = false;
            scaler.UseGrandparent = true;
            
            // A missing or short optional array gives that line full opacity and Alpha blending; a
            // given opacity is clamped to 0–1.
            float opacity = opacities != null && i < opacities.Length ? Mathf.Clamp01(opacities[i]) : 1f;

            penLine.startColor = new Color(rs[i], gs[i], bs[i], opacity);
            penLine.endColor = new Color(end_rs[i], end_gs[i], end_bs[i], opacity);
            penLine.startWidth = DefaultWidth;
            penLine.endWidth = DefaultWidth;
            
            int syncedBlendMode = (blendModes != null && i < blendModes.Length) ? blendModes[i] : (int)SyncedLinesContainer.PenBlendMode.Alpha;
            // Any value other than Additive becomes Alpha, and Additive still uses
            // DefaultRenderMat when AdditiveRenderMat is unset.
            SyncedLinesContainer.PenBlendMode penBlendMode = syncedBlendMode == (int)SyncedLinesContainer.PenBlendMode.Additive ?
                SyncedLinesContainer.PenBlendMode.Additive : SyncedLinesContainer.PenBlendMode.Alpha;
            penLine.material = penBlendMode == SyncedLinesContainer.PenBlendMode.Additive && AdditiveRenderMat
                ? AdditiveRenderMat
                : DefaultRenderMat;

            // Start and end widths are DefaultWidth, and the synced width scales both through the
            // multiplier.
            penLine.widthMultiplier *= widths[i];
            penLine.positionCount = poscounts[i];

            Vector3[] penPoss = new Vector3[penLine.positionCount];

            // Copies this line's slice starting at globalPos; for example, counts {3, 2} copy
            // positions 0–2 and then 3–4.
            Array.Copy(vecPoss, globalPos, penPoss, /*toIndex*/ 0, /*count*/ penLine.positionCount);

            globalPos += penLine.positionCount;

            penLine.SetPositions(penPoss);

            Lines.Add(penLine);
        }
    }
    
    /// <summary>
    /// The total length is summed first so the output is allocated once, and the arrays are then
    /// copied in list order.
    /// </summary>
    public static Vector3[] FlattenedList(List<Vector3[]> list)
    {
        int totalLength = 0;
        foreach (Vector3[] arr in list)
        {
            totalLength += arr.Length;
        }

        Vector3[] outputVector3Array = new Vector3[totalLength];

        int currentIndex = 0;
        foreach (Vector3[] arr in list)
        {
            System.Array.Copy(arr, 0, outputVector3Array, currentIndex, arr.Length);
            currentIndex += arr.Length;
        }
        
        return outputVector3Array;
    }

    public object[] StreamWrite()
    {
        return stream;
    }

    public void StreamRead(object[] data)
    {
        // Empty data returns here, before the stricter length check in SetLines.
        if (data == null || data.Length == 0)
        {
            return;
        }

        SetLines(data);
    }

    public void RegisterMessages() {}
}
