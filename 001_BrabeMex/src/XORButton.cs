using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using VXR;
using VXR.Sound;

/// <summary>
/// A button in a group where activating one deactivates every button in its sisterButtons list; the
/// button switches to the on material, runs the press animation and plays a click.
/// </summary>
public class XORButton : MuseumButton {

    [SerializeField] List<XORButton> sisterButtons;

    //Function designates the main button in a set of XOR Buttons
    public void Activate(){
        meshRenderer.material = onMaterial;
        this.PushButton();

        foreach (XORButton button in sisterButtons)
        {
            // Sisters are switched off before this button is marked active.
            button.Deactivate();
        }

        isActive = true;

        PlayClickSound();
    }

    protected override void HandleCollision(Collider other) {
        // Ignored while already active, while the press animation runs, or for colliders outside
        // the hands layer; Host_Activate buttons respond only on the master client.
        if (!isActive && !meshObject.isAnimating && other.gameObject.layer == handsLayer){
            if (buttonType == ButtonType.Host_Activate){
                if(PhotonNetwork.IsMasterClient){
                    Activate();
                    onPressed.Invoke();
                }
            }else{
                Activate();
                onPressed.Invoke();
            }
        }
    }
}
