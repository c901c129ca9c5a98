using UnityEngine;

public class OrangeFilmPaper : MonoBehaviour
{
    public GameObject objectToBeLookedAt;
    [SerializeField] private AudioSource grabAudioSource;
    private Autohand.Grabbable grabComponent;
    private bool areFingerprintsActivated;
    private FingerprintAnalysisPaper cachedFingerprintAnalysisPaper;
    private Camera cachedCamera;
    private void Start()
    {
        cachedCamera = Camera.main;
        grabComponent = GetComponent<Autohand.Grabbable>();
        grabComponent.OnGrabEvent += OnGrab;
    }

    private void OnGrab(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        if (grabAudioSource.isPlaying)
        {
            grabAudioSource.Stop();
        }
        grabAudioSource.Play();
    }
    
    /// <summary>
    /// Each frame the camera's forward ray finds the target; prints glow only when that line of
    /// sight also passes through this film.
    /// </summary>
    void Update()
    {
        // Get the main camera's position and forward direction
        Vector3 cameraPosition = cachedCamera.transform.position;
        Vector3 cameraForward = cachedCamera.transform.forward;

        // Use RaycastAll to get all hits along the camera's forward direction
        RaycastHit[] hits = Physics.RaycastAll(cameraPosition, cameraForward, float.MaxValue);

        // Loop through all hits
        foreach (var hit in hits)
        {
            // Check if the hit object is the target to be looked at
            if (hit.transform.gameObject == objectToBeLookedAt)
            {
                // Check if the camera is looking through the closest transparent object
                bool isLookingThroughTransparent = IsLookingThroughTransparent(hit.point);
                
                // The target's component is looked up again here, because
                // IsLookingThroughTransparent may have cleared the cached reference.
                cachedFingerprintAnalysisPaper = objectToBeLookedAt.GetComponent<FingerprintAnalysisPaper>();

                if (isLookingThroughTransparent)
                {
                    // When the target has no FingerprintAnalysisPaper, looking through the film
                    // does nothing.
                    if (cachedFingerprintAnalysisPaper)
                    {
                        areFingerprintsActivated = true;
                        cachedFingerprintAnalysisPaper.ActivateAllFingerprintEmission();
                    }
                }
                else
                {
                    // Camera is looking at the object but not through the transparent object
                    if (areFingerprintsActivated)
                    {
                        areFingerprintsActivated = false;
                        cachedFingerprintAnalysisPaper.DeactivateAllFingerprintEmission();
                    }
                    Debug.Log("Camera is looking at the second object, but it's not through the transparent first object");
                }
                // Only the first hit on the target is handled; RaycastAll results are not sorted
                // by distance.
                return; // We are done, exit after finding the target object
            }
        }
        
    }
    
    /// <summary>
    /// The film counts as in the way only through a collider whose attached Rigidbody is on this
    /// object; a collider without a Rigidbody is not detected.
    /// </summary>
    bool IsLookingThroughTransparent(Vector3 targetPoint)
    {
        // Perform another raycast from the camera to the target point to check if the transparent object is in the way
        Ray ray = new Ray(cachedCamera.transform.position, targetPoint - cachedCamera.transform.position);
        RaycastHit[] hits = Physics.RaycastAll(ray, float.MaxValue);

        foreach (var hit in hits)
        {
            // If the object hit has a Rigidbody and is this object (it's transparent)
            if (hit.rigidbody && hit.rigidbody.gameObject == gameObject)
            {
                return true;
            }
        }
        // Clearing here makes the cache null on every failed check.
        cachedFingerprintAnalysisPaper = null;
        return false; // The target object was hit, but not through the transparent object
    }
}
