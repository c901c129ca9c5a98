/*
 * Connects both oxygen-tank cables to a Cutter tool's two attach points, cableAttach and
 * cableAttach2. For a null tool or any other tool, it folds each cable's point 1 back onto its
 * point 0.
 */
using UnityEngine;

public class WeldO2Tank : MonoBehaviour
{
    [SerializeField]
    private LineController cable1;
    [SerializeField]
    private LineController cable2;

    public void ConnectCables(Weld tool)
    {
        if (tool != null && tool.GetTool() == Weld.Tool.Cutter)
        {
            cable1.ChangePoint(1, tool.cableAttach);
            cable2.ChangePoint(1, tool.cableAttach2);
        }
        else
        {
            cable1.ChangePoint(1, cable1.GetPoint(0));
            cable2.ChangePoint(1, cable2.GetPoint(0));
        }
    }
}
