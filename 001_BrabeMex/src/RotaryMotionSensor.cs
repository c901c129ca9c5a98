using UnityEngine;
using UnityEngine.Events;

public class RotaryMotionSensor : MonoBehaviour
{

    bool ready;

    /// <summary>
    /// Serialized only so the current world Z angle shows in the inspector.
    /// </summary>
    [SerializeField] private float _rotation;

    // Start is called before the first frame update
    void Start()
    {
         ready = true;
    }

    // Update is called once per frame
    void Update()
    {
        if(ready)
            SetRotation();
    }

    private void SetRotation()
    {
        // eulerAngles.z is within 0..360, so crossing zero jumps between the two ends.
        _rotation = transform.eulerAngles.z;
    }

}
