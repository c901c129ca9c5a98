using UnityEngine;

public class FertilizationMusicManager : MonoBehaviour
{
    /// <summary>
    /// Start and Update are empty; this component does nothing at runtime.
    /// </summary>
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
