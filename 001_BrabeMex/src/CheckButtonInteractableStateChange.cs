/*
 * A condition whose Check copies a button's current interactable state into the inherited flag and
 * raises the one event that matches that state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using GARSATOR.Conditionals;

public class CheckButtonInteractableStateChange : MonoScriptCondition
{
    bool wasInteractableBeforeClick = true;
    [SerializeField] Button button;
    public UnityEvent onIsInteractable, onNotInteractable;

    public override void Check(){

        flag.Set(button.interactable);

        if(button.interactable){
            onIsInteractable?.Invoke();
        } else {
            onNotInteractable?.Invoke();
        }

        wasInteractableBeforeClick = button.interactable;
    }
}
