/*
 * Component with empty Start and Update, so it adds no behavior.
 */
using Autohand;
using UnityEngine;

public class RosiePosterTracker : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
