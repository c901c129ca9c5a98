using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Autohand;
using Autohand.Demo;
using UnityEngine.XR;

/// <summary>
/// While the primary button is held, puts the clipboard in the non-teleport hand, and releases it
/// when the button is let go.
/// </summary>
public class ClipboardGrabManager : MonoBehaviour
{
    // SerializeField allows you to assign in editor but keep variable private.
    [SerializeField]
    private Grabbable clipboardObject;
    private Rigidbody clipboardRB;
    private VXRLHand ClipboardHand => LocalPlayerManager.GetInstance.NonTeleportHand;
    public bool isPressingButton;
    private Camera cachedCamera;
    private bool handReady;
    private WaitForSeconds handDelayTime; 

   // Start is called before the first frame update
void Start()
{
    cachedCamera = Camera.main;
    clipboardRB = clipboardObject.GetComponent<Rigidbody>();
    // Input is ignored for the first 4 seconds, giving the player rig time to set up its hands.
    handDelayTime = new WaitForSeconds(4f);
    StartCoroutine(HandWaitCoroutine());

    
}

IEnumerator HandWaitCoroutine()
{
    yield return handDelayTime;
    handReady = true;
}

    // Update is called once per frame
    void Update()
    {
        if(handReady && LocalPlayerManager.GetInstance != null && ClipboardHand != null && ClipboardHand.ControllerLink.Devices().Count > 0)
        {
            bool AButtonValue;
         
             if(ClipboardHand.ControllerLink.Devices()[0].TryGetFeatureValue(XRHandControllerLink.GetCommonButton(CommonButton.primaryButton), out AButtonValue))
             {
              // isPressingButton turns the held button into one press and one release event, so
              // the grab runs once per press.
              if(AButtonValue && isPressingButton == false)
              {
                isPressingButton = true;
                //make the clipboard appear in front of the player’s eyes.
                if(ClipboardHand.Hand.GetHeld() != null && ClipboardHand.Hand.GetHeld() != clipboardObject)
                {
                    ClipboardHand.Hand.Release();
                }
                clipboardObject.gameObject.SetActive(true);
                // Only the yaw is set, and it is taken from the camera's y (heading) angle.
                clipboardObject.transform.rotation = Quaternion.Euler(0, cachedCamera.transform.eulerAngles.y, 0);
                clipboardObject.body.isKinematic = false;
                // grab it 
                ClipboardHand.Hand.TryGrab(clipboardObject);
                // If the grab fails, the clipboard is made kinematic again so it does not fall.
                if(clipboardObject.IsHeld() == false)
                {
                    clipboardObject.body.isKinematic = true;
                }
                // Layer 0 is the Default layer.
                clipboardRB.gameObject.layer = 0;
              }
              else if(!AButtonValue && isPressingButton)
              {
                isPressingButton = false;
                if(ClipboardHand.Hand.GetHeld() == clipboardObject)
                {
                    ClipboardHand.Hand.Release();
                }
             }

         }
        }
    }

    void UpdateClipboardParent(Hand hand, Grabbable grabbable)
    {
        clipboardObject.transform.parent = null;
    }
    
}
