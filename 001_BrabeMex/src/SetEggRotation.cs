/*
 * Turns the egg 90 degrees about its local x axis to open and back to close; isOpen keeps repeated
 * calls from adding further turns.
 */
using UnityEngine;

public class SetEggRotation : MonoBehaviour
{
    bool isOpen = false;

    public void SetOpenRotation()
    {
        if (!isOpen)
        {
            isOpen = true;
            this.transform.Rotate(-90, 0, 0);
            Debug.Log("Egg Rotate");
        }
    }

    public void SetClosedRotation()
    {
        if (isOpen)
        {
            isOpen = false;
            this.transform.Rotate(90, 0, 0);
        }
    }
}
