using UnityEngine;

/// <summary>
/// Reveals the teleport only after all four map keys have been reported, in any order.
/// </summary>
public class MapTrigger : MonoBehaviour
{
    [SerializeField] private GameObject teleport;

    bool TE;
    bool PA;
    bool CA;
    bool radio;
    /// <summary>
    /// Unknown keys are ignored. Repeating a key has no extra effect.
    /// </summary>
    public void TriggerState(string state)
    {
        if(state == "CA")
        { 
            CA = true; 
        }
        if (state == "PA")
        {
            PA = true; 
        }
        if (state == "TE")
        {
            TE = true;
        }
        if (state == "radio")
        {
            radio = true;
        }

        if(CA & PA & TE & radio)
        {
            teleport.SetActive(true);
        }


    }
}
