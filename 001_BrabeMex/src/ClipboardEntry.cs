/*
 * Marks one clipboard row that reacts to objects carrying desiredTag as they enter or leave its
 * trigger. Each event fires both an Inspector UnityEvent and a C# delegate; CadaverClipboard
 * subscribes to the enter delegate to start its writing animation. SetEntryText writes the rep
 * count and target from the game manager, and shows the checkmark once the target is met.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BrabeMex.Misc;

public class ClipboardEntry : MonoBehaviour
{
    public delegate void TriggerDelegate(GameObject other);
    public TriggerDelegate TriggerEnterDelegate;
    public TriggerDelegate TriggerExitDelegate;

    [SerializeField] private CadaverClipboard clipboard;
    [SerializeField] private Text text;
    [SerializeField] private string desiredTag;
    [SerializeField] private Image checkmark;

    public UnityEvent OnTriggerEntered;
    public UnityEvent OnTriggerExited;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.IsTaggedAs(desiredTag))
        {
            OnTriggerEntered.Invoke();
            TriggerEnterDelegate?.Invoke(other.gameObject);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.IsTaggedAs(desiredTag))
        {
            OnTriggerExited.Invoke();
            TriggerExitDelegate?.Invoke(other.gameObject);
        }
    }

    public void SetEntryText()
    {
        int reps = clipboard.gameManager.GetReps;
        int repTarget = clipboard.gameManager.repTarget;
        text.text = "Reps Completed: " + reps + ". Rep Target: " + repTarget;
        
        // Equal counts pass: 10 reps against a target of 10 shows the checkmark. Nothing here
        // hides it again.
        if(reps >= repTarget) 
        {
            checkmark.gameObject.SetActive(true);

        }

    }


}
