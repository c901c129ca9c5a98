/*
 * Marks an object as a tool and carries one serialized isAseptic flag.
 */
using UnityEngine;

public class AsepticTool : MonoBehaviour
{
    [SerializeField] public bool isAseptic;
}
