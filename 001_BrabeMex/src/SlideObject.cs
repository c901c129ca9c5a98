using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SlideObject : MonoBehaviour
{
    public float slideSpeed = 1f; // Slide speed
    public float rotationSpeed = 90f; // Degrees per second for rotation
    [SerializeField] public Transform targetPosition; // Target transform representing position and rotation
    private bool isSliding = false;
    public void SlideThisObject()
    {
        // Calls made while a slide is running are ignored.
        if(!isSliding)
        StartCoroutine(Slide());
    }
    private IEnumerator Slide()
    {
        // Gradually move and rotate the object toward the target
        isSliding = true;
        // Both MoveTowards and RotateTowards stop at the target, so the loop ends at it. At speed
        // 1, 2 units take about 2 seconds, and 180° at 90°/s also takes 2 seconds. Speeds must be
        // above 0, or the loop never ends.
        while (Vector3.Distance(transform.position, targetPosition.position) > 0.001f ||
               Quaternion.Angle(transform.rotation, targetPosition.rotation) > 0.001f)
        {
            // Move the object towards the target position
            var step = slideSpeed * Time.deltaTime;
            // The target is read every frame, so a moving target is followed.
            transform.position = Vector3.MoveTowards(transform.position, targetPosition.position, step);

            // Rotate the object towards the target rotation
            var rotationStep = rotationSpeed * Time.deltaTime;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetPosition.rotation, rotationStep);

            yield return null; // Wait for the next frame
        }
        isSliding = false;
        Debug.Log("Object has reached the target position and rotation.");
    }
}
