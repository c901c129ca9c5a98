/*
 * Turns every object in chunkedObjects off at start, on when a collider that passes
 * IsTaggedAs("ChunkRadius") enters this trigger, and off again when one leaves.
 */
using System.Collections.Generic;
using UnityEngine;
using BrabeMex.Misc;

public class ChunkManager : MonoBehaviour
{
    public List<GameObject> chunkedObjects;

    protected virtual void Start()
    {
        HideChunk();
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.IsTaggedAs("ChunkRadius"))
        {
            RevealChunk();
        }
    }

    

    protected virtual void OnTriggerExit(Collider other)
    {
        // No count of the colliders inside is kept, so any one radius leaving hides the chunk even
        // while another is still within.
        if(other.gameObject.IsTaggedAs("ChunkRadius"))
        {
            HideChunk();
        }
    }

    protected virtual void RevealChunk()
    {
        foreach(GameObject go in chunkedObjects)
        {
            go.SetActive(true);
        }
    }

    protected virtual void HideChunk()
    {
        foreach(GameObject go in chunkedObjects)
        {
            go.SetActive(false);
        }
    }
}
