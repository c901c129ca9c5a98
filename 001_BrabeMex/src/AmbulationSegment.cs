using Autohand;
using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// One step of the ambulation lesson that stays correct once reached.
/// </summary>
public class AmbulationSegment : MonoBehaviour
{
    public bool correct;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void CheckCorrect()
    {
        correct = true;
        AmbulationManager.instance.CheckAllSegments();
    }
}
