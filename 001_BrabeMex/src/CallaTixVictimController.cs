/*
 * A MonoBehaviour exposing the public methods GoToTriage and GoToAmbulance.
 */
using UnityEngine;

public class CallaTixVictimController : MonoBehaviour
{
    public void GoToTriage()
    {
        
    }

    public void GoToAmbulance()
    {
        
    }
}
