using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
    [SerializeField] private Camera lookAtCamera;

    [SerializeField] private bool lookOnlyOnAwake;

    // Start is called before the first frame update
    public void Start()
    {
        // Falls back to the main camera; LookCam throws if neither is available.
        if (!lookAtCamera)
        {
            lookAtCamera = Camera.main;
        }

        // When set, the object faces the camera once in Start and is then never updated.
        if (lookOnlyOnAwake)
        {
            LookCam();
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (lookOnlyOnAwake)
        {
            return;
        }

        LookCam();
    }

    public void LookCam()
    {
        // Points the object's forward axis at the camera.
        transform.LookAt(lookAtCamera.transform);
    }
}
