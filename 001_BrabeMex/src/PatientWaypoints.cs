/*
 * Moves the patient toward the waypoint picked by sceneIndex after IncrementSceneIndexServerRpc
 * asks it to. It faces the waypoint each frame and stops within one unit, and the same index
 * drives the animator's SceneIndex.
 */
using UnityEngine;

public class PatientWaypoints : MonoBehaviour
{
    public int sceneIndex;
    private Animator anim;

    [SerializeField] private Transform[] waypoints;

    private bool isMoving;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }
    private void Update()
    {
        if (isMoving)
        {
            // While moving, the index is capped at 3, so the third waypoint is the last target.
            // sceneIndex must be at least 1.
            if (sceneIndex > 2)
            {
                Debug.Log("Final movement");
                sceneIndex = 3;
            }
            
            transform.LookAt(waypoints[sceneIndex - 1].position);
            // Lerping by Time.deltaTime closes that fraction of the remaining gap each frame,
            // about 1.7% at 60 fps, so the approach slows down. On arrival the rotation snaps, but
            // the position does not.
            gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, waypoints[sceneIndex - 1].position, Time.deltaTime);
            if(Vector3.Distance(gameObject.transform.position, waypoints[sceneIndex - 1].position) <= 1f)
            {
                gameObject.transform.rotation = waypoints[sceneIndex-1].transform.rotation;
                isMoving = false;
            }
        }
    }

    public void IncrementSceneIndexServerRpc(bool shouldMove)
    {
        sceneIndex++;
        anim.SetInteger("SceneIndex", sceneIndex);
        if (shouldMove) { isMoving = true; }
    }
}
