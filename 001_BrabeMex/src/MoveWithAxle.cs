using UnityEngine;

public class MoveWithAxle : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Unlike AxleEventTrigger.ChangeZ, this shift is not clamped.
    /// </summary>
    public void ChangeZ(float changeZ) {
        this.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, this.transform.localPosition.z + changeZ);
    }
}
