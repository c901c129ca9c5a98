/*
 * Collects every collider on this object and its children in Awake, so LeashNeck can switch off
 * collisions between the leash and the animal.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Leash : MonoBehaviour
{
    List<Collider> colliders = new List<Collider>();
    public List<Collider> GetColliders => colliders;
    
    private void Awake()
    {
        colliders = GetComponentsInChildren<Collider>().ToList();
    }
}
