using UnityEngine;

public class CircleAnimation : MonoBehaviour
{
    public GameObject[] animObjects;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        foreach(var animObject in animObjects)
        {
            Vector3 euler = animObject.transform.eulerAngles;
            // Rotates 50 degrees a second about z, whatever the frame rate.
            euler.z += Time.deltaTime * 50;
            animObject.transform.eulerAngles = euler;
        }
    }
}
