// Stands in for the pie chart asset's mesh controller (a renderer): its canvas keeps the display settings it is given.
using UnityEngine;

public class PieChartMeshController : MonoBehaviour
{
    public PieChartCanvas currentCanvas = new PieChartCanvas();
}

public class PieChartCanvas
{
    public float denominator = 1;
    public bool showProportions;

    public void EnableProportions() { showProportions = true; }
    public void DisableProportions() { showProportions = false; }
}
