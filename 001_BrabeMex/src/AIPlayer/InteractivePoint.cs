/*
 * Shows a hover tooltip on a UI point and, when clicked, forwards a stored prompt to the lesson
 * interface. Pointer enter and exit from the event system go through OnHoverEnter and OnHoverExit,
 * which swap the dot for the button and tooltip. SetInteractivePoint has to run first to fill the
 * prompt and the tooltip text that OnClick and the tooltip rely on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using RTLTMPro;

namespace AIPlayer
{
    public class InteractivePoint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Label Text")]
        public string label;
        public string body;
        public GameObject tooltip;
        public RTLTextMeshPro tooltipTitle;
        public RTLTextMeshPro tooltipBody;

        [Header("Events")]
        public UnityEvent onClick;

        [Header("UI")]
        public GameObject dot;
        public GameObject button;

        private string prompt;

        public void OnHoverEnter()
        {
            dot.SetActive(false);
            button.SetActive(true);
            tooltip.SetActive(true);
        }

        public void OnHoverExit()
        {
            dot.SetActive(true);
            button.SetActive(false);
            tooltip.SetActive(false);
        }

        public void OnClick()
        {
            onClick.Invoke();

            // The UnityEvent fires on every click, but the prompt is sent only while the agent
            // manager is not busy, so clicks made during a reply are dropped.
            if (!AgentManager.Instance.IsBusy)
            {
                LessonInterface.Instance.SendUserInput(prompt);
            }
        }

        public void SetInteractivePoint(string label, string prompt)
        {
            this.label = label;
            this.prompt = prompt;
            tooltipTitle.text = label;
            tooltipBody.text = body;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Debug.Log("OnPointerEnter");
            OnHoverEnter();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Debug.Log("OnPointerExit");
            OnHoverExit();
        }
    }
}
