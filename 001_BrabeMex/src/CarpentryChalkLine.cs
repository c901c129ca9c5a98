/*
 * Keeps a chalk-line reel's pull-out end on a straight track and drives the line and its middle
 * grab handle from it. Each LateUpdate snaps the tape end back onto its local z axis and sets the
 * reel sound from how far the end moved since the last frame. It then either parks the middle
 * handle halfway between start and end, or, while a hand holds it, lets physics move it and bends
 * the line to that hand. lastZ is the only state kept from frame to frame, and ResetTape and
 * OnEnable reset it.
 */
using Autohand;
using UnityEngine;

public class CarpentryChalkLine : MonoBehaviour
{
    [SerializeField] private Grabbable middlePoint;
    private Rigidbody middlePointBody;
    private CapsuleCollider grabCol;

    [SerializeField] private LineRenderer lineRenderer;

    [SerializeField] private Rigidbody tapeEndBody;
    private Grabbable tapeEndGrabbable;
    [SerializeField] private GameObject tapeEndPoint;

    [SerializeField] private GameObject root;

    [SerializeField] private Transform startPoint;

    [SerializeField] private AudioSource audioSource;
    /// <summary>
    /// lastZ holds the previous frame's tape-end z, so the change per frame drives the sound;
    /// initialY, initialZ and initialRot are the rest pose captured in Awake.
    /// </summary>
    private float currentZ, lastZ, initialY, initialZ;
    private Quaternion initialRot;

    private void Awake()
    {
        tapeEndGrabbable = tapeEndBody.gameObject.GetComponent<Grabbable>();
        initialZ = tapeEndBody.transform.localPosition.z;
        initialY = tapeEndBody.transform.localPosition.y;
        initialRot = tapeEndBody.transform.localRotation;

        middlePointBody = middlePoint.GetComponent<Rigidbody>();
        grabCol = middlePoint.GetComponent<CapsuleCollider>();
    }

    private void OnEnable()
    {
        lastZ = initialZ;
        audioSource.Play();
    }

    private void OnDisable()
    {
        audioSource.Stop();
    }

    private void LateUpdate()
    {
        // Because this runs in LateUpdate, after grabbing and physics have moved the end, it
        // forces x to 0, y and rotation back to rest, and z into initialZ..150, so the end can
        // only slide out along its track.
        tapeEndBody.transform.SetLocalPositionAndRotation(
            new Vector3(0, initialY, Mathf.Clamp(tapeEndBody.transform.localPosition.z, initialZ, 150f)),
            initialRot);

        tapeEndPoint.transform.position = tapeEndBody.transform.position;

        currentZ = tapeEndBody.transform.localPosition.z;
        float diff = Mathf.Abs(currentZ - lastZ);
        // The travel per frame times ten sets pitch (0.9 to 1) and volume (0 to 1); for example,
        // 0.03 units gives 0.3, so pitch 0.9 and volume 0.3, and a tape that isn't moving is
        // silent.
        audioSource.pitch = Mathf.Clamp(diff * 10f, 0.9f, 1f);
        audioSource.volume = Mathf.Clamp(diff * 10f, 0f, 1f);
        
        lastZ = currentZ;


        if (!middlePoint.IsHeld())
        {
            middlePointBody.isKinematic = true;
            // While free, the handle is kinematic and kept at the midpoint, and its capsule is
            // stretched to about the tape length so the whole line can be grabbed.
            middlePoint.transform.position = startPoint.transform.position + (tapeEndBody.transform.position - startPoint.transform.position) * 0.5f;
            grabCol.height = Vector3.Distance(tapeEndBody.transform.localPosition - new Vector3(0,0,0.015f), startPoint.transform.localPosition + new Vector3(0,0,0.05f));
            lineRenderer.SetPosition(1, middlePoint.transform.position);
        }
        else
        {
            middlePointBody.isKinematic = false;
            lineRenderer.SetPosition(1, middlePoint.GetHeldBy()[0].transform.position);
            grabCol.height = 0.1f;
        }
    }

    public void ResetTape()
    {
        tapeEndBody.transform.localPosition = new Vector3(0, initialY, initialZ);
        lastZ = initialZ;
    }
}
