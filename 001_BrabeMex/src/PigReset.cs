using UnityEngine;

/// <summary>
/// Moves the pig back to the marker. Rotation and velocity are left unchanged.
/// </summary>
public class PigReset : MonoBehaviour
{
    public GameObject pigStartPos;
    public GameObject pig;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ResetPigPos()
    {
        pig.transform.position = pigStartPos.transform.position;
    }
}
