/*
 * Moves the object back and forth around its starting local position along the chosen axes. Each
 * frame, sin(time × speed) × height is added to every enabled axis of the position recorded in
 * Start, so the enabled axes move together between −height and +height.
 */
using UnityEngine;

public class OmniDirectionalBob : MonoBehaviour
{
    [SerializeField]
    private float speed = 1f;
    [SerializeField]
    private float height = 0.5f;
    [SerializeField]
    private bool useX = true;
    [SerializeField]
    private bool useY;
    [SerializeField]
    private bool useZ;


    private Vector3 originalPosition;


    private void Start()
    {
        originalPosition = transform.localPosition;
    }

    private void Update()
    {
        float newOffset = Mathf.Sin(Time.time * speed) * height;

        float newX = useX ? originalPosition.x + newOffset : originalPosition.x;
        float newY = useY ? originalPosition.y + newOffset : originalPosition.y;
        float newZ = useZ ? originalPosition.z + newOffset : originalPosition.z;

        transform.localPosition = new Vector3(newX, newY, newZ);
    }
}
