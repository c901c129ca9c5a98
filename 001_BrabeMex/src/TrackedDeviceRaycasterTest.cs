/*
 * Looks up the InputSystemUIInputModule and EventSystem on its own GameObject at Start and keeps
 * them in fields; Update performs no work.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.XR;
using UnityEngine.XR.Interaction.Toolkit.UI;

public class TrackedDeviceRaycasterTest : MonoBehaviour
{
    InputSystemUIInputModule module;
    EventSystem eventSystem;
    TrackedDeviceRaycaster raycaster;

    Controller controller;

    void Start()
    {
        module = GetComponent<InputSystemUIInputModule>();
        eventSystem = GetComponent<EventSystem>();
    }

    void Update()
    {
        
    }
}
