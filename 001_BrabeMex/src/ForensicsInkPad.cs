/*
 * Declares a MonoBehaviour whose only method, Awake, has an empty body.
 */
using Autohand;
using UnityEngine;

public class ForensicsInkPad : MonoBehaviour
{
    private void Awake()
    {
        
    }
}
