/*
 * On start, turns the player so the camera's horizontal facing matches the horizontal forward of
 * root. After two frames it compares the two yaws each frame for up to 3 seconds and applies one
 * correcting rotation as soon as the gap exceeds toleranceDegrees, through the AutoHandPlayer if
 * set, otherwise on backupTransform. If the gap never exceeds the tolerance, nothing is rotated.
 */
using Autohand;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneEnterDirection : MonoBehaviour
{
    [SerializeField] private Transform root;
    [SerializeField] private Camera cam;
    [SerializeField] private AutoHandPlayer AHPlayer;

    [SerializeField] private Transform backupTransform;

    public float toleranceDegrees = 5f;

    void Start()
    {
        if (!cam || !root) return;
        StartCoroutine(AlignRoutine());
    }

    private IEnumerator AlignRoutine()
    {
        yield return null;

        yield return null;

        float timer = 0f;

        // Root's forward is read once; only the camera direction is sampled each frame.
        Vector3 rootForward = root.forward;
        rootForward.y = 0f;
        rootForward.Normalize();

        while (timer < 3f)
        {
            Vector3 camForward = cam.transform.forward;
            camForward.y = 0f;
            camForward.Normalize();

            // Camera facing +X and root facing +Z gives -90, and a -90 degree yaw turns +X onto
            // +Z.
            float angle = Vector3.SignedAngle(

                camForward,
                rootForward,
                Vector3.up);

            if (Mathf.Abs(angle) > toleranceDegrees)
            {
                if (AHPlayer)
                {
                    AHPlayer.AddRotation(Quaternion.Euler(0f, angle, 0f));
                }
                else if (backupTransform)
                {
                    backupTransform.Rotate(0f, angle, 0f);
                }
                // The routine stops after the first correction, so the player is turned at most
                // once.
                yield break;
            }


            timer += Time.deltaTime;
            yield return null;
        }
    }

}
