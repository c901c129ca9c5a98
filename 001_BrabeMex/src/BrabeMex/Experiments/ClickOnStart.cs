/*
 * On Start, sends a submit event through the current EventSystem to the assigned Selectable,
 * pressing it as if a user had.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrabeMex.Experiments
{
    public class ClickOnStart : MonoBehaviour
    {
        [SerializeField] private Selectable toClick;
        
        private void Start() => ExecuteEvents.Execute(toClick.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.submitHandler );
    }
}
