/*
 * Clones one stored line renderer onto a new child of another networked object, which is found by
 * its PhotonView ID. That object's PenContainer then shares this container's line and width lists.
 * The clone also gets a ScaleLineWithParent whose base width comes from the width list, so Lines
 * and OriginalLineWidths must stay index-aligned.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;


public class PenContainer : MonoBehaviourPun
{
    public List<LineRenderer> Lines = new List<LineRenderer>();

    public List<float> OriginalLineWidths = new List<float>();

    public void CloneNewLineObject(string Name, Vector3 SpawnPoint, int LineIndex, int ParentID)
    {
        // Create a new GameObject for each line
        var newLineObject = new GameObject(Name);
        var parentPhotonView = PhotonNetwork.GetPhotonView(ParentID).gameObject;
        newLineObject.AddComponent<LineRenderer>();
        newLineObject.transform.parent = parentPhotonView.transform;
        newLineObject.transform.localRotation = Quaternion.identity;
        newLineObject.transform.localPosition = SpawnPoint;
        CopyLineRendererComponent(Lines[LineIndex].gameObject, newLineObject);
        
        var PenContainer = parentPhotonView.GetComponent<PenContainer>();
        // These assign list references, so both containers hold the same two lists and a change
        // made through either is seen by both.
        PenContainer.Lines = Lines;
        PenContainer.OriginalLineWidths = OriginalLineWidths;
        var scale = newLineObject.AddComponent<ScaleLineWithParent>();
        // The fields are set right after AddComponent, before Unity runs the component's Start.
        // Start therefore sees InheritWidth true and keeps this width instead of reading
        // widthMultiplier.
        scale.InheritWidth = true;
        scale.OriginalWidth = OriginalLineWidths[LineIndex];
    }

    public void CopyLineRendererComponent(GameObject source, GameObject target)
    {
        LineRenderer sourceLine = source.GetComponent<LineRenderer>();
        if (sourceLine != null)
        {
            // A missing target renderer is added, while a missing source only logs an error.
            // positionCount is copied before SetPositions so the target has room for every point.
            LineRenderer targetLine = target.GetComponent<LineRenderer>();
            if (targetLine == null)
            {
                targetLine = target.AddComponent<LineRenderer>();
            }

            // Copy line renderer properties
            targetLine.positionCount = sourceLine.positionCount;
            targetLine.startWidth = sourceLine.startWidth;
            targetLine.endWidth = sourceLine.endWidth;
            targetLine.widthMultiplier = sourceLine.widthMultiplier;
            // The curve is copied after the end widths, so the source's whole curve is what
            // remains on the target.
            targetLine.widthCurve = sourceLine.widthCurve;
            targetLine.material = sourceLine.material;
            targetLine.startColor = sourceLine.startColor;
            targetLine.endColor = sourceLine.endColor;
            targetLine.numCapVertices = sourceLine.numCapVertices;
            targetLine.useWorldSpace = sourceLine.useWorldSpace;

            // Copy the points of the line
            Vector3[] sourcePositions = new Vector3[sourceLine.positionCount];
            sourceLine.GetPositions(sourcePositions);
            targetLine.SetPositions(sourcePositions);
        }
        else
        {
            Debug.LogError("Source GameObject does not have a LineRenderer component.");
        }
    }
}
