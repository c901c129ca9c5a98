/*
 * An empty component. It adds no behaviour beyond being attachable to a GameObject.
 */
using UnityEngine;

public class VetFullActivity : MonoBehaviour
{
}
