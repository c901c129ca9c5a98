/*
 * Collapses and expands a UI window by tweening its vertical scale between zero and its starting
 * value. A button slides between its starting local Y and a configured offset alongside it.
 * Expanding moves the button first and then grows the window. Collapsing shrinks the window first
 * and then returns the button. Each step starts from the previous tween's completion callback, and
 * a shared isTweening flag blocks clicks until the last callback of the sequence clears it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorsaVel
{
    public class CollapsableTranscript : MonoBehaviour
    {
        [SerializeField] GameObject windowToToggle;
        private RectTransform windowToToggleRectTransform;

        [SerializeField] LeanTweenType transcriptCollapseTweenType;
        [SerializeField] LeanTweenType transcriptExpandTweenType;
        [SerializeField] private float transcriptWindowTweenDuration =.3f;

        [SerializeField] LeanTweenType buttonPositionDisplaceTweenType;
        [SerializeField] LeanTweenType buttonPositionReturnTweenType;
        [SerializeField] private float buttonVerticalYOffset;
        private float buttonOriginalYOffset;
        [SerializeField] private float buttonTweenDuration = .2f;

        private bool isCollapsed = true;
        
        private Vector3 collapsedSize = new Vector2(0, 0);
        private float originalYScale;

        [SerializeField] Button collapseToggleButton;

        bool isTweening;

        void Start()
        {
            windowToToggleRectTransform = windowToToggle.GetComponent<RectTransform>();
            buttonOriginalYOffset = collapseToggleButton.GetComponent<RectTransform>().localPosition.y;
            // This must be read before the scale is zeroed below; otherwise expanding would tween
            // the window back to 0.
            originalYScale = windowToToggleRectTransform.localScale.y;

            collapseToggleButton.onClick.AddListener(ToggleWindowCollapse);
            
            // Starts the window collapsed, matching isCollapsed's initial true, while leaving X
            // and Z unchanged.
            windowToToggleRectTransform.localScale = new Vector3(windowToToggleRectTransform.localScale.x ,0, windowToToggleRectTransform.localScale.z);
        }

        public void ToggleWindowCollapse()
        {
            // Clicks during a running sequence are ignored, so a sequence cannot be interrupted or
            // started twice.
            if (!isTweening)
            {
                if (isCollapsed)
                {
                    OnExpandBegin();
                } else OnCollapseBegin();

                // The flag flips when a sequence starts, not when it ends, so during a tween it
                // names the state being moved toward.
                isCollapsed = !isCollapsed;
            }
        }

        private void OnCollapseBegin()
        {
            isTweening = true;
            LeanTween.scaleY(windowToToggle, 0, transcriptWindowTweenDuration)
                .setEase(transcriptCollapseTweenType)
                .setOnComplete(ReturnToggleButtonPosition);
        }

        private void ReturnToggleButtonPosition()
        {
            
            LeanTween.moveLocalY(
                collapseToggleButton.gameObject, buttonOriginalYOffset, buttonTweenDuration)
                .setEase(buttonPositionReturnTweenType)
                .setOnComplete(OnCollapseComplete);
        }

        private void OnCollapseComplete()
        {
            Debug.LogError("Collapse Complete");
            // The flag is cleared only here and in OnExpandComplete, the final callbacks of the
            // two chains.
            isTweening = false;
        }

        private void OnExpandBegin()
        {
            isTweening = true;

            LeanTween.moveLocalY(collapseToggleButton.gameObject, buttonVerticalYOffset, buttonTweenDuration)
                .setEase(buttonPositionDisplaceTweenType)
                .setOnComplete(ExpandTranscriptWindow);
        }

        private void ExpandTranscriptWindow()
        {
            LeanTween.scaleY(windowToToggle, originalYScale, transcriptWindowTweenDuration)
                .setEase(transcriptExpandTweenType)
                .setOnComplete(OnExpandComplete);
        }

        private void OnExpandComplete()
        {
            Debug.LogError("Expand Complete");
            isTweening = false;
        }
    }
}
