using UnityEngine;

/// <summary>
/// Bobs the object along local Y around its starting height.
/// </summary>
public class bob : MonoBehaviour
{
    [SerializeField] private float speed = 1f;
    [SerializeField] private float height = 0.5f;
    private float offset;
    // Start is called before the first frame update
    void Start()
    {
        // Captured once, so the motion stays centred on the start height. With speed 1 and height
        // 0.5, y swings between offset-0.5 and offset+0.5 about every 6.28 s.
        offset = transform.localPosition.y;
    }

    // Update is called once per frame
    void Update()
    {
        // Get the current position
        var position = transform.localPosition;
        
        // Calculate the new Y position depending on a sine wave
        float newY = Mathf.Sin(Time.time * speed);
        
        // Apply the new position
        transform.localPosition = new Vector3(
            transform.localPosition.x,  
            newY * height + offset, 
            transform.localPosition.z
            );
    }
}
