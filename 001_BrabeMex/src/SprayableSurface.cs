/*
 * Records that a surface was sprayed and with which liquid, then notifies OnSpray listeners.
 * Callers decide when to call RecieveSpray. IsDesiredSprayLiquid compares against an inspector-set
 * liquid, which Start replaces with Ninhydrin when usesDesiredSprayLiquid is off.
 */
using Autohand;
using UnityEngine;
using BrabeMex.Misc;


[RequireComponent(typeof(BrabeMex.Misc.Tags.Tags))]
/// <summary>
/// When a particle hits, I chose to manually call. So it's up to the speaker to call the behavior.
/// </summary>
public class SprayableSurface : MonoBehaviour {

    public SurfaceSprayDelegate OnSpray;

    public bool hasBeenSprayed { get; private set; }

    public bool playFeedbackAudioOnSpray = true;

    public bool usesDesiredSprayLiquid = true;

    [NaughtyAttributes.ShowIf("usesDesiredSprayLiquid")][SerializeField] private SpritzerLiquidType desiredLiquidType;
    public SpritzerLiquidType currentRecievedLiquid { get; private set; }

    void Start() {
        if (!usesDesiredSprayLiquid) {
            desiredLiquidType = SpritzerLiquidType.Ninhydrin;
        }
    }

    public void RecieveSpray(SpritzerLiquidType liquidType) {

        // A later spray overwrites the stored liquid. hasBeenSprayed stays true once set.
        currentRecievedLiquid = liquidType;

        hasBeenSprayed = true;

        // Listeners run after the state is updated, so they see the new liquid.
        OnSpray?.Invoke(currentRecievedLiquid);


    }

    public bool IsDesiredSprayLiquid(SpritzerLiquidType liquid) {
        if (liquid == desiredLiquidType)
            return true;
        return false;

    }

    public delegate void SurfaceSprayDelegate(SpritzerLiquidType recievedLiquid);


}
