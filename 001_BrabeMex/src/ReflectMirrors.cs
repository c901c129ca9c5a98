using UnityEngine;

/// <summary>
/// Manages mirror reflections.
/// </summary>
public class ReflectMirrors : MonoBehaviour
{
    /// <summary>
    /// Camera corresponding with 1st person view.
    /// </summary>
    [Tooltip("Camera corresponding with 1st person view.")]
    [SerializeField] private Camera playerCamera;
    [SerializeField] private bool fetchMainCameraOnEnable;
    private Transform playerTransform; // local transform

    /// <summary>
    /// Camera used to render reflected image.
    /// </summary>
    [Tooltip("Camera used to render reflected image.")]
    [SerializeField] private Camera reflectionCamera;
    private Transform mirrorTransform; // local transform

    /// <summary>
    /// The normal vector pointing out from the reflecting mirror.
    /// </summary>
    public Vector3 MirrorNormal => mirrorTransform.forward;

    /// <summary>
    /// Aims this object's forward along the player-to-mirror direction reflected about the mirror
    /// normal, so the reflection camera looks the way a real mirror would show.
    /// </summary>
    private void Start()
    {
        
        // find local cameras if not set
        if (!reflectionCamera)
            reflectionCamera = GetComponentInChildren<Camera>(true);

        if (!playerCamera)
            FetchMainCamera();

        // cache transforms
        if (playerCamera)
            playerTransform = playerCamera.transform;

        // The parent must be the mirror surface, with its forward axis as the normal.
        mirrorTransform = transform.parent; // to obtain the transform that corresponds with the plane of reflection
        
    }

    private void OnEnable()
    {
        // Lets a mirror follow a main camera that changes while the scene runs.
        if (fetchMainCameraOnEnable)
            FetchMainCamera();
    }

    public void FetchMainCamera()
    {
        // Clears the cached transform when no main camera exists, so FixedUpdate skips instead of
        // using a stale one.
        playerCamera = Camera.main;

        if (playerCamera)
            playerTransform = playerCamera.transform;
        else
            playerTransform = null;
    }

    void FixedUpdate()
    {
        if (!playerTransform || !mirrorTransform)
            return;

        // Reflects the vector from the player to the mirror centre, so the view changes as the
        // player moves.
        Vector3 reflectVector = Vector3.Reflect(mirrorTransform.position - playerTransform.position, MirrorNormal);
        transform.forward = reflectVector;

    }
}
