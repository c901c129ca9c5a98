/*
 * Unity component that declares Start and Update hooks whose bodies are empty.
 */
using UnityEngine;

public class VXRLMenuThemeHandler : MonoBehaviour
{
    private void Start()
    {

    }

    private void Update()
    {

    }
}
