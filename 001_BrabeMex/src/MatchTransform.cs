/*
 * Copies a given transform's position and rotation onto this object once, when Match is called.
 */
using UnityEngine;

public class MatchTransform : MonoBehaviour
{
    public bool matchPosition = false;
    public bool matchRotation = false;
    public void Match(Transform transformToMatch)
    {
        transform.position = transformToMatch.position;
        transform.rotation = transformToMatch.rotation;
    }
}
