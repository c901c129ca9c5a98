using UnityEngine;
using Autohand.Demo;

/// <summary>
/// Casts a ray from this transform to highlight FSRaycastable objects and selects them with the
/// trigger.
/// </summary>
public class RaycastFireSafetyObj : VXRLCallbacks
{
    private float raycastDistance = 10;
    private bool hitValidObject;
    private RaycastHit raycastHit;
    [SerializeField]
    private LayerMask objectsToHit;
    private FSRaycastable lastHitRaycastable;

    [SerializeField] private GameObject rightRaycastSpriteObj;

    private bool isActive;
    /// <summary>
    /// Runs once the hands exist, because the right hand is looked up by name in the scene.
    /// </summary>
    public override void OnHandsInitialized()
    {
        base.OnHandsInitialized();
        BindRaycastSprite();
    }

    private void BindRaycastSprite()
    {
        // update raycast origin
        Transform rightHand = GameObject.Find("Hand Components (XR)(R)").transform;
        // Parents the pointer sprite to the right hand so it follows the controller; the offsets
        // are tuned to that hand model.
        rightRaycastSpriteObj.transform.parent = rightHand;
        rightRaycastSpriteObj.transform.localPosition = new Vector3(-0.147f, 0.01f, 1.976f);
        rightRaycastSpriteObj.transform.localRotation = Quaternion.Euler(new Vector3(52.711f, -94.8f, -90));
        rightRaycastSpriteObj.transform.localScale = new Vector3(0.003223598f, 1.4523f, 1.154746f);
        // disable raycast
        rightRaycastSpriteObj.SetActive(false); // enabled / disabled by master client
    }

    private void FixedUpdate()
    {
        if (isActive)
        {
            // Trigger colliders count as hits, so hazards marked only by triggers can still be
            // pointed at.
            hitValidObject = Physics.Raycast(
                this.transform.position,
                this.transform.TransformDirection(Vector3.forward),
                out raycastHit,
                raycastDistance,
                objectsToHit,
                QueryTriggerInteraction.Collide);

            // A hit without an FSRaycastable counts the same as no hit.
            // Looked up in the parents so child colliders of a raycastable also count.
            FSRaycastable raycastable = hitValidObject ? raycastHit.collider.GetComponentInParent<FSRaycastable>() : null;

            // The highlight only changes when a different raycastable is hit, so it is not
            // re-shown every physics step.
            if (raycastable != null && raycastable != lastHitRaycastable)
                // we did hit a new raycastable so we want to show a highlight
            {
                // hide last hit raycastable
                if (lastHitRaycastable != null)
                {
                    lastHitRaycastable.HideHighlight();
                }

                // refresh lastHitRaycastable
                lastHitRaycastable = raycastable;
                // show new raycastable
                lastHitRaycastable.ShowHighlight();
            }
            // no raycastable is hit: hide last hit obj aswell
            else if (raycastable == null && lastHitRaycastable != null)
            {
                lastHitRaycastable.HideHighlight();
                lastHitRaycastable = null;
            }

            // check if trigger is pressed
            if (lastHitRaycastable && LocalPlayerManager.GetInstance.TeleportHand.ControllerLink.Devices().Count > 0 &&
                LocalPlayerManager.GetInstance.TeleportHand.ControllerLink.Devices()[0].TryGetFeatureValue(
                    XRHandControllerLink.GetCommonAxis(CommonAxis.trigger), out float triggerValue) &&
                triggerValue > 0.1f)
            {
                // select object
                SelectRaycastable();
            }
        }
    }

    public void SelectRaycastable()
    {
        if (lastHitRaycastable)
            lastHitRaycastable.SelectObject();
    }

    /// <summary>
    /// Turns off the component as well as the flag, so FixedUpdate stops running while disabled.
    /// </summary>
    public void SetRaycastingEnabled(bool active)
    {
        isActive = active;
        rightRaycastSpriteObj.SetActive(active);
        this.enabled = active;
    }
}
