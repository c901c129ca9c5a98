using UnityEngine;

public class TransformFollow : MonoBehaviour
{
    public GameObject objectToFollow;

    // Update is called once per frame
    void Update()
    {
        // Copies the world pose every frame. objectToFollow must be assigned.
        this.transform.position = objectToFollow.transform.position;
        this.transform.rotation = objectToFollow.transform.rotation;
    }
}
