/*
 * Reveals and hides the chunk for colliders whose Unity tag is Player, in place of the base
 * class's IsTaggedAs check.
 */
using UnityEngine;

public class ChunkManagerPlayerTag : ChunkManager
{

    protected override void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.CompareTag("Player"))
        {
            RevealChunk();
        }
    }

    

    protected override void OnTriggerExit(Collider other)
    {
        if(other.gameObject.CompareTag("Player"))
        {
            HideChunk();
        }
    }

}
