/*
 * Permits spawning only when a download state instance exists, has a current module, and that
 * module's "noMediaTablet" additional data is false.
 */
using BrabeMex.Startup;
using VXRLToolSpawned = SELSABEXToolSpawned;

public class ToolSpawnedForMediaTablet : VXRLToolSpawned
{
    public override bool AdditionalSpawnRequirements()
    {
        return VXRLDownloadState.Instance
               && VXRLDownloadState.Instance.CurrentModule != null
               && !VXRLDownloadState.Instance.CurrentModule.AdditionalData("noMediaTablet");
    }
}
