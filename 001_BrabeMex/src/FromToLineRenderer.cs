using UnityEngine;

//direct line renderer to point to positions
//Used for planetarium project
public class FromToLineRenderer : MonoBehaviour
{
    private LineRenderer lineRenderer;

    [SerializeField]
    private Transform lineFrom, lineTo;

    // Start is called before the first frame update
    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        // The endpoints are set once at Start, so the line does not follow later movement of
        // either transform.
        lineRenderer.SetPosition(0, lineFrom.position);
        lineRenderer.SetPosition(1, lineTo.position);
    }
}
