/*
 * Moves the workbench clamp between its starting local pose, captured in Start, and the table
 * clamp point. It also routes the gun cable's point 1 either to a given welding tool or back to
 * the cable's own point 0. WeldingWorkstation's SetCables calls these methods whenever the step's
 * tool changes.
 */
using UnityEngine;

public class WeldMachine : MonoBehaviour
{
    //This object manages its own cable, and the clamp that's directly attached to the workbench
    [SerializeField]
    private LineController clampCable;
    [SerializeField]
    private LineController gunCable;
    [SerializeField]
    private Transform clamp;
    [SerializeField]
    private Transform clampTop;
    [SerializeField]
    private Transform clampBottom;
    [SerializeField]
    private Transform tableClampPoint;

    Vector3 startPos;
    Vector3 startRot;

    private void Start()
    {
        // Start must run before UnclampFromTable; until then the stored pose is the zero vector,
        // and unclamping would send the clamp to its parent's origin.
        startPos = clamp.transform.localPosition;
        startRot = clamp.transform.localEulerAngles;
    }

    public void ClampToTable()
    {
        // Position and rotation are set in world space, so the clamp lands exactly on the table
        // point wherever either object sits in the hierarchy.
        clamp.transform.SetPositionAndRotation(tableClampPoint.transform.position, tableClampPoint.transform.rotation);
    }

    public void UnclampFromTable()
    {
        clamp.transform.localPosition = startPos;
        clamp.transform.localEulerAngles = startRot;
    }

    public void ConnectCable(Weld tool)
    {
        if (tool != null)
        {
            gunCable.ChangePoint(1, tool.cableAttach);
        }
        else
        {
            // With no tool, point 1 is given the value read back from point 0, so both ends of the
            // gun cable coincide.
            gunCable.ChangePoint(1, gunCable.GetPoint(0));
        }
    }
}
