/*
 * Applies a gear choice from a UI element: it writes the serialized state and gear to the
 * TractorControl and moves the active marker to this element's local height.
 */
using UnityEngine;

namespace ElleNix.PelraTec
{
    public class GearShiftSelect : MonoBehaviour
    {
        [SerializeField] RectTransform active;
        [SerializeField] TractorControl tractor;
        [SerializeField] int state;
        [SerializeField] VehicleController.GearState gearState;

        public void SetGear()
        {
            if(tractor)
            {
                tractor.Gear = state;
                tractor.SetGear(gearState);
                active.anchoredPosition = Vector2.up * transform.localPosition.y;
            }
        }
    }
}
