/*
 * Snaps this object's local Euler angles down to multiples of snapValue every frame.
 */
using UnityEngine;

public class SnappedRotation : MonoBehaviour
{
    [SerializeField] float snapValue = 5;

    /// <summary>
    /// LateUpdate runs after Update, so the snap applies to rotations set earlier in the frame.
    /// </summary>
    private void LateUpdate()
    {

        // Subtracting the remainder rounds each angle down: with snapValue 5, 47 degrees becomes
        // 45. snapValue must be nonzero.
        Quaternion snapped = Quaternion.Euler(transform.localRotation.eulerAngles.x - transform.localRotation.eulerAngles.x % snapValue, //x
                                                  transform.localRotation.eulerAngles.y - transform.localRotation.eulerAngles.y % snapValue, //y
                                                  transform.localRotation.eulerAngles.z - transform.localRotation.eulerAngles.z % snapValue); //z


        transform.localRotation = snapped;
    }

}
