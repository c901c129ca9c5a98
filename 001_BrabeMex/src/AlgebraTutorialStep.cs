/*
 * A serializable tutorial step that holds a condition asset, an optional arrow and two event
 * hooks. Activate clears completion, shows the arrow and notifies the condition and listeners.
 * EvaluateComplete polls the condition, and the first time it is met it hides the arrow and fires
 * the completion hooks.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class AlgebraTutorialStep{
    [Header("Name (just to remember what this does)")]
    [SerializeField] private string title;
    
    [Header("Visuals")]
    [SerializeField] private GameObject arrow;

    [Header("Condition")] [SerializeField]
    private AlgebraTutorialConditionSO condition;
    public bool isActive;

    public bool IsCompleted { get; private set; }
    
    [Header("Hooks")]
    public UnityEvent onActivated;
    public UnityEvent onCompleted;

    public void Activate(MonoBehaviour runner){
        IsCompleted = false;
        if (arrow){ arrow.SetActive(true);}
        condition?.OnActivate(runner);
        onActivated?.Invoke();
    }

    public bool EvaluateComplete(MonoBehaviour runner){
        // Once a step is completed, later polls return true without re-running the condition or
        // the hooks.
        if (IsCompleted){
            return true;
        }

        // A step without a condition never completes through polling.
        if (condition == null){
            return false;
        }
        if (condition.IsMet(runner)){
            Complete(runner);
            return true;
        }
        
        return false;
    }

    private void Complete(MonoBehaviour runner){
        IsCompleted = true;
        
        if (arrow){ arrow.SetActive(false);}
        
        condition?.OnComplete(runner);
        onCompleted?.Invoke();
    }
}
