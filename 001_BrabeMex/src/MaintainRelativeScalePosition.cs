using Photon.Pun;
using TelegramSystem;
using UnityEngine;

/// <summary>
/// When parent scales indefinitely, maintain same position within scale
/// </summary>
public class MaintainRelativeScalePosition : MonoBehaviour, ILazyTelegram
{
    private Vector3 lastParentScale;
    private bool initialized;

    private void Awake()
    {
    }

    public void LazyRegister()
    {
    }

    public void InitializeRPC()
    {
    }

    public void Initialize(Vector3 initialPosition_, Vector3 initialScale)
    {
        lastParentScale = initialScale;
        initialized = true;
    }

    private void LateUpdate()
    {
        if (initialized)
        {
            //Track how much scale changes from last time we had a valid scale and update local position if changed
            Vector3 parentScale = transform.parent.parent.localScale;
            if(parentScale != lastParentScale)
            {
                // Ratio of the new scale to the last one; a zero component in the last scale
                // divides by zero.
                Vector3 percentChange = new Vector3(
                    parentScale.x / lastParentScale.x,
                    parentScale.y / lastParentScale.y,
                    parentScale.z / lastParentScale.z);

                // Scales the current position, so repeated changes build on each other.
                transform.localPosition = Vector3.Scale(transform.localPosition, percentChange);
                lastParentScale = parentScale;
            }
        }
    }
}
