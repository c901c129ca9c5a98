/*
 * Counts identified supply vents and return vents separately. When a count reaches its limit of
 * four, it fires the matching UnityEvent and moves the instructor canvas: to position 2 after
 * supply vents and to position 1 after return vents.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CYSAVO_HVAC
{
    public class IdentifyVents : MonoBehaviour
    {
        private int supplyVentCount = 0;
        private int returnVentCount = 0;
        private int maxSupplyVentCount = 4;
        private int maxReturnVentCount = 4;
        [SerializeField] private MoveInstructorCanvas moveInstructorCanvas;

        public UnityEvent OnAllSupplyVentsIdentified;
        public UnityEvent OnAllReturnVentsIdentified;

        public void IncrementSupplyVentCount()
        {
            supplyVentCount++;

            // The check is "less than" rather than "equal", so every call past the limit also
            // fires. For example, a fifth supply identification invokes the event and moves the
            // canvas again.
            if (supplyVentCount < maxSupplyVentCount)
                return;
            else
            {
                OnAllSupplyVentsIdentified.Invoke();
                moveInstructorCanvas.MoveInstructorCanvasToPos2();
            }
        }

        public void IncrementReturnVentCount()
        {
            returnVentCount++;

            if(returnVentCount < maxReturnVentCount)
                return;
            else
            {
                OnAllReturnVentsIdentified.Invoke();
                moveInstructorCanvas.MoveInstructorCanvasToPos1();
            }
        }
    }
}
