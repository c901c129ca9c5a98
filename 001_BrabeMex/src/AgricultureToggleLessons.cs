/*
 * Configures the seven lesson portals for either the demo or the full version. Both methods appear
 * as inspector buttons through NaughtyAttributes and hand each portal its own serialized flag,
 * which turns the portal on when true and otherwise shows that mode's notice.
 */
using NaughtyAttributes;
using UnityEngine;

public class AgricultureToggleLessons : MonoBehaviour
{
    /// <summary>
    /// Demo flags are read only by PrepareDemoVersion and full flags only by PrepareFullVersion, so
    /// the two settings for a lesson are independent.
    /// </summary>
    [SerializeField]
    private bool demoPPEIsActive, demoHandToolsIsActive, demoLivestockIsActive, demoTractorIsActive, demoSimpleMachinesIsActive, demoSoilIsActive, demoHazardsIsActive,
        fullPPEIsActive, fullHandToolsIsActive, fullLivestockIsActive, fullTractorIsActive, fullSimpleMachinesIsActive, fullSoilIsActive, fullHazardsIsActive;

    [SerializeField]
    private AgriculturePortal portalPPE, portalHandTools, portalLivestock, portalTractor, portalSimpleMachines, portalSoil, portalHazards;
    
    [Button()]
    public void PrepareDemoVersion()
    {
        portalPPE.ToggleForDemo(demoPPEIsActive);
        portalHandTools.ToggleForDemo(demoHandToolsIsActive);
        portalLivestock.ToggleForDemo(demoLivestockIsActive);
        portalTractor.ToggleForDemo(demoTractorIsActive);
        portalSimpleMachines.ToggleForDemo(demoSimpleMachinesIsActive);
        portalSoil.ToggleForDemo(demoSoilIsActive);
        portalHazards.ToggleForDemo(demoHazardsIsActive);
    }

    [Button()]
    public void PrepareFullVersion()
    {
        portalPPE.ToggleForFullVersion(fullPPEIsActive);
        portalHandTools.ToggleForFullVersion(fullHandToolsIsActive);
        portalLivestock.ToggleForFullVersion(fullLivestockIsActive);
        portalTractor.ToggleForFullVersion(fullTractorIsActive);
        portalSimpleMachines.ToggleForFullVersion(fullSimpleMachinesIsActive);
        portalSoil.ToggleForFullVersion(fullSoilIsActive);
        portalHazards.ToggleForFullVersion(fullHazardsIsActive);
    }
}
