using UnityEngine;

public class billboard : MonoBehaviour
{
    [Range(0.1f, 5)]
    public float Speed = 1.5f;

    void Update()
    {
        //Quaternion for the rotation of Object faces the camera
        Quaternion rotation = Quaternion.LookRotation(
            -(new Vector3(Camera.main.transform.position.x,transform.position.y,Camera.main.transform.position.z) - transform.position));

        //lerp between a's rotation and b's rotation
        transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * Speed);
    }
}
