/*
 * OnDistanceChange measures the world distance from this transform to endPoint and shows it in
 * feet, so 1 unit reads "3.28"; OnLock does nothing.
 */
using UnityEngine;

public class tm : MonoBehaviour
{
    [SerializeField] private TMPro.TextMeshPro tmp;
    [SerializeField] private bool isLocked;
    [SerializeField] private Transform endPoint;
    private float measureDistance;
    private const float convertToFeet = 3.28084f;


    private void OnDistanceChange()
    {
        measureDistance = Vector3.Distance(transform.position, endPoint.transform.position);
        tmp.text = string.Format("{0:0.##}", measureDistance * convertToFeet);
    }
    
    private void OnLock(){ }

}
