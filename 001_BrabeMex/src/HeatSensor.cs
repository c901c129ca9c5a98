/*
 * Empty component with no fields or behaviour.
 */
using UnityEngine;
using Autohand;

public class HeatSensor : MonoBehaviour
{

}
