using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scales a canvas by the distance from the dragging ray's end to a fixed max-scale point.
/// </summary>
public class UIScaleButton : UIModifyButton, IBeginDragHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private Transform maxScalePoint;
    [SerializeField] [Tooltip("The higher this number, the less the canvas will scale. If your starting scale is 1, ~4,380 here is a good start.")] private float scaleIncreaseDivisor;
    [SerializeField] private Vector3 maxCanvasScale;
    [SerializeField] private float lerpDuration;
    
    [SerializeField] GameObject scaleBackgroundCanvas;

    void Start()
    {
        if (maxScalePoint.GetComponent<Image>())
        {
            maxScalePoint.GetComponent<Image>().enabled = false;
        }
        if (scaleBackgroundCanvas.activeInHierarchy)
            scaleBackgroundCanvas.SetActive(false);
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        buttonRaycastWorldPos = eventData.pointerCurrentRaycast.worldPosition;
        currentRayInteractor = GetInteractingHand();
    }

    public void OnDrag(PointerEventData eventData)
    {
        ScaleCanvas();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        //Turns on scale buttons when the scale button is selected.
        scaleBackgroundCanvas.SetActive(true);

        //Makes the pivot the bottom center of the canvas for easier shrinking for edit mode
        parentCanvasTransform.pivot = new Vector2(0.5f, 0);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        scaleBackgroundCanvas.SetActive(false);
    }

    /// <summary>
    /// Handles the main scaling of the canvas
    /// </summary>
    public void ScaleCanvas()
    {
        Vector3[] currentlyDraggingPoints = new Vector3[20];

        if (currentRayInteractor.GetLinePoints(ref currentlyDraggingPoints, out var numOfPoints))
        {
            //Last point is the end of the line hanging off to where the interactor's hand is
            Vector3 currentDragPoint = currentlyDraggingPoints[numOfPoints - 1];

            //Gets the distance from the end of the hanging line and the maxScale point
            float distanceToMaxScalePoint = Vector3.Distance(currentDragPoint, maxScalePoint.position);

            //The Vector3s need to be synced so scaling stays proportional
            Vector3 newScale = new Vector3(1f / (distanceToMaxScalePoint * scaleIncreaseDivisor), 1f / (distanceToMaxScalePoint * scaleIncreaseDivisor), 1f / (distanceToMaxScalePoint * scaleIncreaseDivisor));

            //The following if statement keeps the canvas from blowing up to an unusable size

            //The scale will continue if the new scale is still lesser than the maximum canvas scale and when the distance is reduced to a smaller scale.
            //This prevents the canvas from getting too small and unusable.
            if (parentCanvasTransform.localScale.magnitude < maxCanvasScale.magnitude || newScale.magnitude < parentCanvasTransform.localScale.magnitude)
            {
                LerpCanvasScale(newScale);
            }
        }
    }
    
    private Coroutine lerpRoutine;

    private void LerpCanvasScale(Vector3 newScale)
    {
        if (lerpRoutine != null)
            StopCoroutine(lerpRoutine);
        lerpRoutine = StartCoroutine(LerpCanvasScaleRoutine(newScale));
    }

    private IEnumerator LerpCanvasScaleRoutine(Vector3 newScale)
    {
        //This line below uses lerp because it creates a smooth change instead of a snap
        //The duration will slowly multiply first, then the canvasTransform will keep its proper pivot
        for (float f = Time.unscaledDeltaTime; f < lerpDuration; f += Time.unscaledDeltaTime)
        {
            parentCanvasTransform.localScale = Vector3.Lerp(parentCanvasTransform.localScale, newScale, f / lerpDuration);
            yield return null;
        }
        //A caveat after the lerp: we need to set the scale to where the user wants to go as the lerp method is not exact, and we want to 
        //preserve that their hand's movement has been matched to the correct new scale
        parentCanvasTransform.localScale = newScale;
        lerpRoutine = null;
    }
}
