using UnityEngine;

public class Child_No_Rotation : MonoBehaviour
{
    // Update is called once per frame
    private void LateUpdate()
    {
        // Runs in LateUpdate so the parent's rotation for this frame is already applied.
        transform.rotation = Quaternion.Euler(transform.parent.rotation.x * -1,
            transform.parent.rotation.y * -1,
            transform.parent.rotation.z * -1);
    }
}
