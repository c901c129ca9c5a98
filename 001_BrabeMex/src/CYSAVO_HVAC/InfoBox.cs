/*
 * Draws a two-point line from lineFrom to lineTo. The points are set once in Start, so later
 * movement of either transform is not shown.
 */
using UnityEngine;

namespace CYSAVO_HVAC
{
    public class InfoBox : MonoBehaviour
    {
        [SerializeField] private LineRenderer line;
        [SerializeField] private Transform lineFrom;
        [SerializeField] private Transform lineTo;

        void Start()
        {
            line.SetPosition(0, lineFrom.position);
            line.SetPosition(1, lineTo.position);
        }

        void Update()
        {
            
        }
    }
}
