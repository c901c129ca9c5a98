/*
 * Keeps a tape measure's pull-out end on its track and shows the distance from the start point in
 * feet. LateUpdate clamps the end, sets the reel sound from the travel per frame, then refreshes
 * the readout. OnEnable and ResetTape refresh it too, so the text matches the tape without waiting
 * a frame.
 */
using UnityEngine;

public class CarpentryTapeMeasure : MonoBehaviour
{
    [SerializeField] private Rigidbody tapeEndBody;
    private Autohand.Grabbable tapeEndGrabbable;
    [SerializeField] private GameObject tapeEndPoint;

    [SerializeField] private GameObject root;

    [SerializeField] private Transform startPoint;
    [SerializeField] private MonoFlag lockFlag;
    [SerializeField] private TMPro.TextMeshPro tmpMeasurement;

    [SerializeField] private AudioSource audioSource;
    private float currentZ, lastZ, initialY, initialZ;
    private Quaternion initialRot;
    private float currentMeasurement;

    private void Awake()
    {
        tapeEndGrabbable = tapeEndBody.gameObject.GetComponent<Autohand.Grabbable>();
        initialZ = tapeEndBody.transform.localPosition.z;
        initialY = tapeEndBody.transform.localPosition.y;
        initialRot = tapeEndBody.transform.localRotation;
    }

    private void OnEnable()
    {
        lastZ = initialZ;
        audioSource.Play();
        UpdateMeasurement();
    }

    private void OnDisable()
    {
        audioSource.Stop();
    }

    public void ResetTape()
    {
        tapeEndBody.transform.localPosition = new Vector3(0, initialY, initialZ);
        lastZ = initialZ;
        UpdateMeasurement();
    }

    private void LateUpdate()
    {
        // Because this is applied after grabbing and physics, it keeps the end at x 0, at rest y,
        // and with z within initialZ..150.
        tapeEndBody.transform.localPosition =
            new Vector3(0, initialY, Mathf.Clamp(tapeEndBody.transform.localPosition.z, initialZ, 150f));
        
        tapeEndBody.transform.localRotation = initialRot;
        
        
        tapeEndPoint.transform.position = tapeEndBody.transform.position;

        currentZ = tapeEndBody.transform.localPosition.z;
        float diff = Mathf.Abs(currentZ - lastZ);
        audioSource.pitch = Mathf.Clamp(diff * 10f, 0.9f, 1f);
        audioSource.volume = Mathf.Clamp(diff * 10f, 0f, 1f);

        UpdateMeasurement();
        lastZ = currentZ;
    }

    private void UpdateMeasurement()
    {
        // The world distance times 3.28084 converts metres to feet; 1.5 m shows as 4.92 ft,
        // because the format keeps at most two decimals.
        currentMeasurement = Vector3.Distance(tapeEndBody.transform.position, startPoint.position) * 3.28084f;
        tmpMeasurement.text = $"{currentMeasurement:0.##} ft";
    }
}
