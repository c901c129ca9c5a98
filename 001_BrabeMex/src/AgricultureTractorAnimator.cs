/*
 * Exposes public hooks for the tractor sequence: the fork and return-to-start hooks forward to the
 * accidents table activity, the tip hooks each switch on one tip object, and Complete sets the
 * completion flag true. OnHitDitch and OnFallOffBridge only reuse the matching tip methods.
 */
using UnityEngine;

public class AgricultureTractorAnimator : MonoBehaviour
{
    [SerializeField]
    private MonoFlag tractorIsComplete;
    
    [SerializeField] private GameObject tipBridge, tipDitch, 
        tipExtraPerson, tipRops;

    [SerializeField]
    private AgricultureAccidentsTractorTable activity;
    public void OnReachFork()
    {
        activity.AtForkInRoad();
    }

    public void BridgeTip()
    {
        tipBridge.SetActive(true);
    }
    
    public void DitchTip()
    {
        tipDitch.SetActive(true);
    }

    public void OnHitDitch()
    {
        DitchTip();
    }
    
    public void OnFallOffBridge()
    {
        BridgeTip();
    }
    
    public void ExtraPersonFallOff()
    {
        tipExtraPerson.SetActive(true);
    }
    
    public void ReturnToStart()
    {
        activity.ResetTractorReady();
    }

    public void NoRops()
    {
        tipRops.SetActive(true);
    }

    public void Complete()
    {
        tractorIsComplete.Set(true);
    }
    
}
