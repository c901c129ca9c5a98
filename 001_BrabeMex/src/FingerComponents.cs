/*
 * Collects a collider and a transform from each configured finger object into lists that
 * AutohandVRIKInitializer reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class FingerComponents : MonoBehaviour
{
    [Tooltip("Need to Be In Order: Thumb, Index, Middle, Ring, Pinky") ]
    [SerializeField] public List<GameObject> fingers= new List<GameObject>();
    
    public List<Collider> fingerColliders = new List<Collider>();
    public List<Transform> fingerTransforms = new List<Transform>();
    
    private void Start()
    {
        // The lists follow the order of fingers; a finger without a Collider adds a null entry to
        // fingerColliders.
        foreach (GameObject fin in fingers)
        {
            fingerColliders.Add(fin.GetComponent<Collider>());
            fingerTransforms.Add(fin.GetComponent<Transform>());
        }
        
    }
    
}
