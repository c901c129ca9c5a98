/*
 * Activates every listed object when this component is enabled and deactivates them all when it is
 * disabled.
 */
using UnityEngine;

public class FrameObjectActivator : MonoBehaviour
{
    public GameObject[] objects;

    private void OnEnable()
    {
        foreach (GameObject g in objects)
            g.SetActive(true);
    }

    private void OnDisable()
    {
        foreach (GameObject g in objects)
            g.SetActive(false);
    }
}
