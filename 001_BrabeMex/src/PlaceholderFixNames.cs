/*
 * Gives the inspector a button that calls GenerateMesh(false) on every PlaceholderMesh found in
 * the scene.
 */
using NaughtyAttributes;
using UnityEngine;

public class PlaceholderFixNames : MonoBehaviour
{
    
    [Button()]
    void Fix()
    {
        var lookup = FindObjectsByType<PlaceholderMesh>(FindObjectsSortMode.None);
        foreach (var item in lookup)
        {
            item.GenerateMesh(false);
        }
    }
}
