/*
 * Records which place point it sits on and raises onWear or onRemove only when that changes. Wear
 * is ignored while a point is recorded, and Remove is ignored unless it comes from the recorded
 * point.
 */
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;

public class WearableGoggles : MonoBehaviour
{
    [SerializeField]
    public UnityEvent onWear;
    
    [SerializeField]
    public UnityEvent onRemove;
    
    [ShowNonSerializedField]
    private WearableGogglesPlacePoint wearableGogglesPlacePoint;

    public void Remove(WearableGogglesPlacePoint wgpp)
    {
        if (wearableGogglesPlacePoint != wgpp)
        {
            return;
        }

        wearableGogglesPlacePoint = null;
        onRemove?.Invoke();
    }

    public void Wear(WearableGogglesPlacePoint wgpp)
    {
        if (wearableGogglesPlacePoint != null)
        {
            return;
        }

        wearableGogglesPlacePoint = wgpp;
        onWear?.Invoke();
    }
}
