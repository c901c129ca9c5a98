/*
 * Each LateUpdate blends this transform between two entries of positions: when index changes, the
 * previous target becomes the start, and progress 0 to 1 moves toward the new one.
 */
using UnityEngine;

public class LerpToPos : MonoBehaviour
{
    public Transform[] positions;
    public float progress;
    public int index;
    private int cIndex;
    private int pIndex;
    private void LateUpdate()
    {
        Evaluate();
    }
    public void Evaluate()
    {
        if(cIndex != index)
        {
            pIndex = cIndex;
            cIndex = index;
        }
        transform.position = Vector3.Lerp(positions[pIndex].position, positions[cIndex].position, progress);
        transform.rotation = Quaternion.Lerp(positions[pIndex].rotation, positions[cIndex].rotation, progress);
    }
}
