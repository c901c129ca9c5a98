/*
 * Only stores a size value, zero by default; Start does nothing.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class TMPSizeProtector : MonoBehaviour
{
    public float size = 0;

    void Start()
    {
    }
}
