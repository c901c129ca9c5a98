/*
 * Hides a set of renderers until a collider tagged "ChunkRadius" overlaps this object's trigger,
 * and hides them again when it leaves. Start gathers every MeshRenderer and SkinnedMeshRenderer on
 * and under the listed objects into two lists, then hides them. The two trigger callbacks then
 * switch those same lists on or off, so Start must run before any trigger event.
 */
using System.Collections.Generic;
using UnityEngine;
using BrabeMex.Misc;

public class MeshRendererChunkManager : MonoBehaviour
{
    public List<GameObject> chunkedObjects;
    /// <summary>
    /// Filled once in Start; objects added to chunkedObjects later are not tracked.
    /// </summary>
    private List<MeshRenderer> meshRenderers;
    private List<SkinnedMeshRenderer> skinnedMeshRenderers;

    protected virtual void Start()
    {
        meshRenderers = new List<MeshRenderer>();
        skinnedMeshRenderers = new List<SkinnedMeshRenderer>();

        foreach (GameObject chunkedObject in chunkedObjects)
        {
            // The object's own renderer is checked first, and a SkinnedMeshRenderer is only looked
            // for when no MeshRenderer is present.
            if (chunkedObject.GetComponent<MeshRenderer>() != null)
                meshRenderers.Add(chunkedObject.GetComponent<MeshRenderer>());
            else if (chunkedObject.GetComponent<SkinnedMeshRenderer>() != null)
                skinnedMeshRenderers.Add(chunkedObject.GetComponent<SkinnedMeshRenderer>());

            // By default GetComponentsInChildren skips inactive children, so renderers under
            // objects that are inactive at Start are never collected.
            if (chunkedObject.transform.GetComponentsInChildren<MeshRenderer>().Length > 0)
                meshRenderers.AddRange(chunkedObject.transform.GetComponentsInChildren<MeshRenderer>());
            if (chunkedObject.transform.GetComponentsInChildren<SkinnedMeshRenderer>().Length > 0)
                skinnedMeshRenderers.AddRange(chunkedObject.transform.GetComponentsInChildren<SkinnedMeshRenderer>());
        }

        // Hidden at startup so the chunk stays invisible until a "ChunkRadius" collider enters.
        HideChunk();
    }

    protected void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.IsTaggedAs("ChunkRadius"))
        {
            RevealChunk();
        }
    }
    
    protected void OnTriggerExit(Collider other)
    {
        if (other.gameObject.IsTaggedAs("ChunkRadius"))
        {
            HideChunk();
        }
    }

    protected virtual void RevealChunk()
    {
        // Only renderers whose GameObject is active in the hierarchy are touched; inactive ones
        // keep whatever enabled state they had.
        foreach (MeshRenderer meshRenderer in meshRenderers)
            if (meshRenderer.gameObject.activeInHierarchy)
                meshRenderer.enabled = true;
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
            if(skinnedMeshRenderer.gameObject.activeInHierarchy)
                skinnedMeshRenderer.enabled = true;
    }

    protected virtual void HideChunk()
    {
        foreach (MeshRenderer meshRenderer in meshRenderers)
            if (meshRenderer.gameObject.activeInHierarchy)
                meshRenderer.enabled = false;
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
            if(skinnedMeshRenderer.gameObject.activeInHierarchy)
                skinnedMeshRenderer.enabled = false;
    }
}
