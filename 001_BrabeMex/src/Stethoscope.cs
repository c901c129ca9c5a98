/*
 * Holds two serialized object references and has no behaviour of its own.
 */
using UnityEngine;

public class Stethoscope : MonoBehaviour
{
    [SerializeField]
    GameObject top;
    [SerializeField]
    GameObject bottom;

    
}
