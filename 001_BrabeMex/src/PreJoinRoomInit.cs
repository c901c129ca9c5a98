/*
 * Empty MonoBehaviour: it declares no fields, methods or Unity messages.
 */
using UnityEngine;

public class PreJoinRoomInit : MonoBehaviour
{
}
