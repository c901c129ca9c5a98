/*
 * Holds a belt speed setting, two units by default.
 */
using UnityEngine;

public class BeltManager : MonoBehaviour
{
    public float speed = 2f;
}
