/*
 * Counts calls to AddToCompleted; when the count reaches TotalInGroup (2 by default) it returns to
 * zero before invoking AllPokesCompleted, so the group can complete again.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class PokeMultiGroupHandler : MonoBehaviour
{
    [SerializeField]
    private int TotalInGroup = 2;
    private int Completed = 0;
    public UnityEvent AllPokesCompleted;

    public void AddToCompleted()
    {
        Completed++;
        if (Completed >= TotalInGroup)
        { 
            Completed = 0;
            AllPokesCompleted.Invoke(); 
        }
    }

}
