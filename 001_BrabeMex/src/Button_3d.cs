using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A 3D push button, such as the CPR trainer's chest: each push into its trigger counts one
/// compression and raises onPressed. A push counts once, however many colliders of it enter,
/// and the next one counts only after all of them have left.
/// </summary>
public class Button_3d : MonoBehaviour
{
    public int totalCompressions;

    public UnityEvent onPressed = new UnityEvent();

    private int collidersInside;

    private void OnTriggerEnter(Collider other)
    {
        collidersInside++;
        if (collidersInside > 1) return;

        totalCompressions++;
        onPressed?.Invoke();
    }

    private void OnTriggerExit(Collider other)
    {
        if (collidersInside > 0) collidersInside--;
    }
}
