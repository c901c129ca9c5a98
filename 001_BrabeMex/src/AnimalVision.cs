/*
 * Holds the VisionRay components that register through AddRay. It passes a Rigidbody entering or
 * leaving vision on to the Animal's vicinity methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AnimalVision : MonoBehaviour
{
    [SerializeField]
    private List<VisionRay> rays = new List<VisionRay>();

    [SerializeField]
    private Animal animal;

    public UnityEvent onEnterVision;
    public UnityEvent onExitVision;

    public void AddRay(VisionRay ray)
    {
        rays.Add(ray);
    }

    public void OnEnterVision(Rigidbody body)
    {
        animal.InterestingItemEnterVicinity(body);
    }

    public void OnExitVision(Rigidbody body)
    {
        animal.InterestingItemExitVicinity(body);
    }

}
