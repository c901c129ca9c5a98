/*
 * Drives a tractor scenario through animator triggers and a set of physical buttons. Start wires
 * the path buttons and the ready button to their handlers and a click effect, caches each button's
 * renderer, then locks the three path buttons. Pressing ready checks two flags in a fixed order
 * and either plays a failure animation or calls AtForkInRoad, which unlocks the path buttons and
 * whitens the path lines. Choosing a path colours its line blue and the others grey, fires that
 * path's trigger and locks all three buttons again until ResetPathDecision or AtForkInRoad runs.
 */
using UnityEngine;

public class AgricultureAccidentsTractorTable : MonoBehaviour
{
    [SerializeField] private Animator tractorAnimator;
    [SerializeField] private PushablePhysicalButton safeButton;
    [SerializeField] private PushablePhysicalButton ditchButton;
    [SerializeField] private PushablePhysicalButton bridgeButton;
    [SerializeField] private PushablePhysicalButton tractorReadyButton;
    /// <summary>
    /// Renderers are filled in Start, so Enable, Disable and the Select methods need Start to have
    /// run first.
    /// </summary>
    private MeshRenderer safeRend;
    private MeshRenderer ditchRend;
    private MeshRenderer bridgeRend;
    private MeshRenderer tractorReadyRend;
    [SerializeField] private Material matButtonDisabled;
    [SerializeField] private Material matButtonSelected;
    [SerializeField] private Material matButtonDefault;
    [SerializeField] private MonoEffect clickedEffect;
    [SerializeField] private MonoEffect correctEffect;
    [SerializeField] private MonoEffect wrongEffect;
    [SerializeField] private LineRenderer safePath;
    [SerializeField] private LineRenderer ditchPath;
    [SerializeField] private LineRenderer bridgePath;

    /// <summary>
    /// Both flags must read true for TryTractorReady to reach AtForkInRoad.
    /// </summary>
    [SerializeField] private MonoFlag isExtraPersonSafe;
    [SerializeField] private MonoFlag isRopsOnTractor;

    public void AtForkInRoad()
    {
        EnableButtons();
        tractorAnimator.SetTrigger("isReady");

        // All three lines go white to clear any blue or grey left by an earlier choice.
        safePath.startColor = Color.white;
        ditchPath.startColor = Color.white;
        bridgePath.startColor = Color.white;

        safePath.endColor = Color.white;
        ditchPath.endColor = Color.white;
        bridgePath.endColor = Color.white;
    }

    private void Start()
    {
        // Each path button gets its handler and a separate click-effect listener; the ready button
        // gets the same pair.
        safeButton.localPressedEvent.AddListener(SelectSafe);
        ditchButton.localPressedEvent.AddListener(SelectDitch);
        bridgeButton.localPressedEvent.AddListener(SelectBridge);
        safeButton.localPressedEvent.AddListener(() => { clickedEffect.Trigger();  });
        ditchButton.localPressedEvent.AddListener(() => { clickedEffect.Trigger(); });
        bridgeButton.localPressedEvent.AddListener(() => { clickedEffect.Trigger(); });
        tractorReadyButton.localPressedEvent.AddListener(() => { clickedEffect.Trigger(); });
        tractorReadyButton.localPressedEvent.AddListener(TryTractorReady);

        safeRend = safeButton.GetComponent<MeshRenderer>();
        ditchRend = ditchButton.GetComponent<MeshRenderer>();
        bridgeRend = bridgeButton.GetComponent<MeshRenderer>();
        tractorReadyRend = tractorReadyButton.GetComponent<MeshRenderer>();

        // The ready button starts in the default look, while the path buttons are put into the
        // disabled look just below.
        tractorReadyRend.sharedMaterial = matButtonDefault;

        DisableButtons();
    }

    public void TryTractorReady()
    {
        // The ready button stays off and shows the selected look until ResetTractorReady restores
        // it.
        tractorReadyButton.enabled = false;
        tractorReadyRend.sharedMaterial = matButtonSelected;

        // Logs the negated flags, so "True False" means the extra person check fails and the ROPS
        // check passes.
        Debug.Log(!isExtraPersonSafe.Get() + " " + !isRopsOnTractor.Get());

        // The extra person check comes first, so when both flags are false only the "extra person"
        // trigger fires.
        if (!isExtraPersonSafe.Get())
        {
            tractorAnimator.SetTrigger("extra person");
            return;
        }
        else if (!isRopsOnTractor.Get())
        {
            tractorAnimator.SetTrigger("no rops");
            return;
        }
        
        Debug.Log("ready");
        // Success reuses AtForkInRoad, so the "isReady" trigger and the button unlock happen only
        // on this path.
        AtForkInRoad();
    }

    public void SelectSafe()
    {
        safePath.startColor = Color.blue;
        ditchPath.startColor = Color.grey;
        bridgePath.startColor = Color.grey;
        safePath.endColor = Color.blue;
        ditchPath.endColor = Color.grey;
        bridgePath.endColor = Color.grey;

        tractorAnimator.SetTrigger("safe");
        // DisableButtons paints all three buttons with the disabled material, so the selected
        // material must be applied after it or it would be overwritten.
        DisableButtons();
        safeRend.sharedMaterial = matButtonSelected;
    }

    public void SelectDitch()
    {
        safePath.startColor = Color.grey;
        ditchPath.startColor = Color.blue;
        bridgePath.startColor = Color.grey;
        safePath.endColor = Color.grey;
        ditchPath.endColor = Color.blue;
        bridgePath.endColor = Color.grey;

        tractorAnimator.SetTrigger("ditch");
        DisableButtons();
        ditchRend.sharedMaterial = matButtonSelected;
    }

    public void SelectBridge()
    {
        safePath.startColor = Color.grey;
        ditchPath.startColor = Color.grey;
        bridgePath.startColor = Color.blue;
        safePath.endColor = Color.grey;
        ditchPath.endColor = Color.grey;
        bridgePath.endColor = Color.blue;

        tractorAnimator.SetTrigger("bridge");
        DisableButtons();
        bridgeRend.sharedMaterial = matButtonSelected;
    }

    public void DisableButtons()
    {
        // The ready button is left alone here; it has its own reset in ResetTractorReady.
        safeButton.enabled = false;
        ditchButton.enabled = false;
        bridgeButton.enabled = false;
        safeRend.sharedMaterial = matButtonDisabled;
        ditchRend.sharedMaterial = matButtonDisabled;
        bridgeRend.sharedMaterial = matButtonDisabled;
    }

    public void EnableButtons()
    {
        safeButton.enabled = true;
        ditchButton.enabled = true;
        bridgeButton.enabled = true;
        safeRend.sharedMaterial = matButtonDefault;
        ditchRend.sharedMaterial = matButtonDefault;
        bridgeRend.sharedMaterial = matButtonDefault;
    }

    /// <summary>
    /// Same as AtForkInRoad without the "isReady" trigger, letting a path be chosen again without
    /// restarting the tractor animation.
    /// </summary>
    public void ResetPathDecision()
    {
        EnableButtons();

        safePath.startColor = Color.white;
        ditchPath.startColor = Color.white;
        bridgePath.startColor = Color.white;

        safePath.endColor = Color.white;
        ditchPath.endColor = Color.white;
        bridgePath.endColor = Color.white;
    }

    public void ResetTractorReady()
    {
        tractorReadyButton.enabled = true;
        tractorReadyRend.sharedMaterial = matButtonDefault;
    }
}
