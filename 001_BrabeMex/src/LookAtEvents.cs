/*
 * Watches whether the main camera is facing this object within a distance. It fires startLookingAt
 * when the camera turns toward it and stopLookingAt when it turns away, and counts how long the
 * gaze has lasted. Separate start and stop angles let the state hold steady near the threshold.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LookAtEvents : MonoBehaviour
{
    public bool IsLookingAt { get; private set; } = false;
    public float TimeLookingAt { get; private set; } = 0.0f;
    [SerializeField]
    UnityEvent startLookingAt;
    [SerializeField]
    UnityEvent stopLookingAt;
    [SerializeField]
    float startAngle;
    [SerializeField]
    float stopAngle;
    [SerializeField]
    float maxDistance;
    Transform _playerHead;

    // Start is called before the first frame update
    void Start()
    {
        // The head is taken from Camera.main once, so a camera swapped in later is not followed.
        _playerHead = Camera.main.transform;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 playerPosition = _playerHead.position;
        Vector3 objectDir = (transform.position - playerPosition);
        float sqrMag = objectDir.sqrMagnitude;
        float dot = Vector3.Dot(objectDir.normalized, _playerHead.forward);
        // The angle is a linear remap of the dot product, not a true angle: dot 1 gives 0, dot 0
        // gives 90, and dot -1 gives 180.
        float angle = 90f - dot * 90f;
        bool startCondition = angle < startAngle;
        bool stopCondition = angle > stopAngle;
        // Squared values are compared to avoid a square root; e.g. maxDistance 3 accepts sqrMag
        // below 9.
        bool distanceCondition = sqrMag < maxDistance * maxDistance;

        if (!IsLookingAt)
        {
            if (startCondition && distanceCondition)
            {
                IsLookingAt = true;
                startLookingAt.Invoke();
            }
        }
        else
        {
            if (stopCondition || !distanceCondition)
            {
                IsLookingAt = false;
                stopLookingAt.Invoke();
                // The early return leaves TimeLookingAt at its final value during the frame
                // stopLookingAt fires; the next frame resets it.
                return;
            }
            else
            {
                TimeLookingAt += Time.deltaTime;
            }
        }

        if (!IsLookingAt)
            TimeLookingAt = 0f;
    }
}
