/*
 * Component whose Start and Update are empty, so it adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoSliderNoInteraction : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
