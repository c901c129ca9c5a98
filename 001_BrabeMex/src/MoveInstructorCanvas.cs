/*
 * Moves the instructor canvas to one of two anchor transforms, copying their world position and
 * rotation at call time.
 */
using UnityEngine;

public class MoveInstructorCanvas : MonoBehaviour
{
    [SerializeField] private Transform instructorCanvas;

    [SerializeField] private Transform canvasPos1;
    [SerializeField] private Transform canvasPos2;

    public void MoveInstructorCanvasToPos1()
    {
        instructorCanvas.position = canvasPos1.position;
        instructorCanvas.rotation = canvasPos1.rotation;
    }

    public void MoveInstructorCanvasToPos2()
    {
        instructorCanvas.position = canvasPos2.position;
        instructorCanvas.rotation = canvasPos2.rotation;
    }
}
