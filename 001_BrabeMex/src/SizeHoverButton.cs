/*
 * Grows a UI button toward a target scale while the pointer is over it, and returns it to its
 * Start scale when the pointer leaves. The pointer handlers only set the target and the starting
 * value. Update then steps the scale each frame until it is within 0.1 of the target, and then
 * snaps to the target.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class SizeHoverButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private bool isLerpingSize;
    [SerializeField] private float sizeLerpSpeed;
    [SerializeField] private Vector3 desiredEndScale;

    private Vector3 cachedEndScale;
    private float sizeLerpProgress;
    private Vector3 newSizeVector;
    private Vector3 startSize;

    void Start()
    {
        startSize = transform.localScale;
        cachedEndScale = desiredEndScale;
    }

    void Update()
    {
        if (isLerpingSize)
        {
            // All three axes follow the x component, and the step is applied per frame. For
            // example, going from 1 toward 1.2 at speed 0.05 gives 1.05, 1.1 and 1.15, then it
            // snaps, since the remaining distance is about 0.087.
            if (Mathf.Abs(Vector3.Distance(newSizeVector, desiredEndScale)) > 0.1f)
            {
                // Steps from the size at enter or exit toward the target, whichever way it lies.
                sizeLerpProgress = Mathf.MoveTowards(sizeLerpProgress, desiredEndScale.x, Mathf.Abs(sizeLerpSpeed));
                newSizeVector.x = sizeLerpProgress;
                newSizeVector.y = sizeLerpProgress;
                newSizeVector.z = sizeLerpProgress;
                transform.localScale = newSizeVector;
            }
            else
            {
                isLerpingSize = false;
                transform.localScale = desiredEndScale;
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData) 
    {
        isLerpingSize = true;
        sizeLerpProgress = transform.localScale.x;
        desiredEndScale = cachedEndScale;
    }

    public void OnPointerExit(PointerEventData eventData)
    {

        isLerpingSize = true;
        sizeLerpProgress = transform.localScale.x;
        desiredEndScale = startSize;
    }
}
