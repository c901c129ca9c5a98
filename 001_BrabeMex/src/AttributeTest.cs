/*
 * Marks the shield field on this component with ActivityLogged.
 */
using UnityEngine;

public class AttributeTest : MonoBehaviour 
{
    [ActivityLogged]
    public float shield;
}
