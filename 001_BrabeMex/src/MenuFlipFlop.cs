/*
 * Swings a menu panel round when a Player-tagged collider enters or leaves this object's trigger,
 * tweening the panel's local position and rotation over one second.
 */
using UnityEngine;

public class MenuFlipFlop : MonoBehaviour
{
    /// <summary>
    /// The two poses are half a unit apart on local X and face opposite ways (90 vs -90 degrees
    /// yaw), so entering turns the panel to face the other side.
    /// </summary>
    Vector3 forwardPosition = new Vector3(22.75f, 1.5f, -1f);
    Vector3 forwardRotation = new Vector3(0f, 90f, 0f);
    Vector3 backwardPosition = new Vector3(22.25f, 1.5f, -1f);
    Vector3 backwardRotation = new Vector3(0f, -90f, 0f);

    public RectTransform rectTransform;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            FacingBackward();
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            FacingForward();

        }
    }

    private void FacingForward()
    {
        LeanTween.moveLocal(rectTransform.gameObject, forwardPosition, 1f);
        LeanTween.rotateLocal(rectTransform.gameObject, forwardRotation, 1f);

    }
    private void FacingBackward()
    {
        LeanTween.moveLocal(rectTransform.gameObject, backwardPosition, 1f);
        LeanTween.rotateLocal(rectTransform.gameObject, backwardRotation, 1f);
    }
}
