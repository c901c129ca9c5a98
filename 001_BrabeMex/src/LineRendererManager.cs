/*
 * Pins the line's first and last points to the two transforms plus a shared offset after each
 * update, in edit mode too; middle points stay as they are.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LineRendererManager : MonoBehaviour
{
    private LineRenderer Line;
    [SerializeField] private Transform StartPoint, EndPoint;
    [SerializeField] private Vector3 offset;

    void OnEnable() 
    {
        Line = GetComponent<LineRenderer>(); 
    }

    private void LateUpdate()
    {    
        Line.SetPosition(0,StartPoint.position + offset);  
        Line.SetPosition(Line.positionCount-1,EndPoint.position + offset);
    }
}
