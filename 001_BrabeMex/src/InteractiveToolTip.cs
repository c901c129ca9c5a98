/*
 * Shows a label-and-body tooltip that follows the mouse and stays inside its parent canvas.
 * Callers fill and show it through the static Instance with EnableTooltip and hide it with
 * DisableTooltip. While it is enabled, Update moves it each frame by converting the mouse position
 * into canvas-local space, adding offset, and pulling the result back inside the canvas edges.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InteractiveToolTip : MonoBehaviour
{
    public static InteractiveToolTip Instance
    {
        get;
        private set;
    }

    public TextMeshProUGUI labelText;
    public TextMeshProUGUI bodyText;
    public RectTransform tooltip;

    public Vector2 offset = new Vector2(10, 10);

    private RectTransform canvasRectTransform;
    private Camera uiCamera;
    private bool tooltipEnabled;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // A second copy removes only this component, leaving the first registered one as
            // Instance.
            Destroy(this);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        Canvas canvas = GetComponentInParent<Canvas>();
        canvasRectTransform = canvas.GetComponent<RectTransform>();
        // A Screen Space Overlay canvas needs a null camera for the screen-to-local conversion;
        // other render modes use the canvas's world camera.
        uiCamera = canvas.renderMode == RenderMode.ScreenSpaceOverlay
            ? null
            : canvas.worldCamera;
    }

    public void EnableTooltip(string label, string body)
    {
        labelText.text = label;
        bodyText.text = body;
        tooltipEnabled = true;
        tooltip.gameObject.SetActive(true);
    }

    public void DisableTooltip()
    {
        tooltipEnabled = false;
        tooltip.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (tooltipEnabled)
        {
            FollowMouse();
        }
    }

    public void FollowMouse()
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, Input.mousePosition, uiCamera, out localPoint);
        localPoint += offset;
        tooltip.anchoredPosition = GetVisiblePosition(localPoint);
    }

    private Vector2 GetVisiblePosition(Vector2 anchoredPosition)
    {
        Vector2 tooltipSize = tooltip.rect.size;
        Vector2 pivot = tooltip.pivot;
        Vector2 visiblePosition = anchoredPosition;

        // Treats canvas-local space as centred on zero and uses the pivot to find each tooltip
        // edge. Example: canvas width 1920, tooltip width 300, pivot x 0 and x 800 give a right
        // edge of 800 + 300 = 1100, which exceeds 960, so x becomes 960 - 300 = 660.
        if (visiblePosition.x + (1f - pivot.x) * tooltipSize.x > canvasRectTransform.rect.width / 2f)
        {
            visiblePosition.x = canvasRectTransform.rect.width / 2f - (1f - pivot.x) * tooltipSize.x;
        }

        if (visiblePosition.x - pivot.x * tooltipSize.x < -canvasRectTransform.rect.width / 2f)
        {
            visiblePosition.x = -canvasRectTransform.rect.width / 2f + pivot.x * tooltipSize.x;
        }

        if (visiblePosition.y + (1f - pivot.y) * tooltipSize.y > canvasRectTransform.rect.height / 2f)
        {
            visiblePosition.y = canvasRectTransform.rect.height / 2f - (1f - pivot.y) * tooltipSize.y;
        }

        if (visiblePosition.y - pivot.y * tooltipSize.y < -canvasRectTransform.rect.height / 2f)
        {
            visiblePosition.y = -canvasRectTransform.rect.height / 2f + pivot.y * tooltipSize.y;
        }

        return visiblePosition;
    }
}
