/*
 * This component has no members and adds no behaviour.
 */
using UnityEngine;

public class ContinueTask : MonoBehaviour
{
}
