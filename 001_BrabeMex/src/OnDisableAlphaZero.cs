/*
 * Makes the CanvasGroup on the same object fully transparent whenever this component is enabled or
 * disabled.
 */
using UnityEngine;

public class OnDisableAlphaZero : MonoBehaviour
{
    CanvasGroup canvasGroup;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        canvasGroup.alpha = 0;
    }

    private void OnDisable()
    {
        canvasGroup.alpha = 0;
    }
}
