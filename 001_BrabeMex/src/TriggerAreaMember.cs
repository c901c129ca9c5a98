/*
 * Empty component with no fields or methods; adding it attaches no behaviour.
 */
using UnityEngine;

public class TriggerAreaMember : MonoBehaviour
{
    
}
