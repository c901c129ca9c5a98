/*
 * Holds a Chirality value on an object that must also carry an XRBaseController.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

[RequireComponent(typeof(XRBaseController))]
public class ChiralityMarker : MonoBehaviour
{
    public Chirality value;

}
