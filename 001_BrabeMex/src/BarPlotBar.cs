/*
 * Holds a serialized handle object reference and defines no behaviour.
 */
using UnityEngine;
using Autohand;

public class BarPlotBar : MonoBehaviour
{
    [SerializeField] private GameObject handle;
}
