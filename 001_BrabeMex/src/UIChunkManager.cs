using System.Collections.Generic;
using UnityEngine;
using BrabeMex.Misc;

/// <summary>
/// Shows the listed canvases only while a collider tagged ChunkRadius overlaps this trigger, and
/// hides them at start.
/// </summary>
public class UIChunkManager : MonoBehaviour
{
    /// <summary>
    /// Canvases that will be displayed/hidden on chunk enter/exit
    /// </summary>
    public List<UnityEngine.Canvas> chunkedCanvases;

    protected virtual void Start()
    {

        // Hidden from the first frame, so the canvases show only after an enter event.
        HideChunk();
    }

    /// <summary>
    /// Displays canvases corresponding to chunked content when the player enters the trigger
    /// </summary>
    /// <param name="other"></param>
    protected void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.IsTaggedAs("ChunkRadius"))
        {
            RevealChunk();
        }
    }
    /// <summary>
    /// Hides canvases corresponding to chunked content
    /// </summary>
    /// <param name="other"></param>
    protected void OnTriggerExit(Collider other)
    {
        if (other.gameObject.IsTaggedAs("ChunkRadius"))
        {
            HideChunk();
        }
    }

    protected virtual void RevealChunk()
    {
        foreach (var chunkedCanvas in chunkedCanvases)
        {
            chunkedCanvas.enabled = true;
        }
    }

    protected virtual void HideChunk()
    {
        foreach (var chunkedCanvas in chunkedCanvases)
        {
            chunkedCanvas.enabled = false;
        }
    }
}
