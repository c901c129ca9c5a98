/*
 * A toggle button linked to a sister. Activating it deactivates the sister, so activation here
 * leaves at most one of the pair on. Host_Activate buttons toggle through CallActivateRPC and
 * CallDeactivateRPC, and other types toggle only locally. Serialize and Deserialize carry only the
 * one-byte Id.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class NANDButton : MuseumButton
{
    [SerializeField]
    private NANDButton sisterButton;

    public PhotonView photonView { get; private set; }
    public byte Id { get; set; }

    protected override void Start ()
    {
        base.Start ();
        photonView = GetComponent<PhotonView> ();
    }

    /// <summary>
    /// Host_Activate buttons go through the network, so all clients change; other types change only
    /// on this client.
    /// </summary>
    public void Interact ()
    {
        if (isActive)
        {
            if (buttonType == ButtonType.Host_Activate)
            {
                CallDeactivateRPC (photonView);
            }
            else
            {
                Deactivate ();
            }
        }
        else
        {
            if (buttonType == ButtonType.Host_Activate)
            {
                CallActivateRPC (photonView);
            }
            else
            {
                Activate ();
            }
        }
    }

    [PunRPC]
    public void Activate ()
    {
        // Ignored while already on or while the press animation runs.
        if (!isActive && !meshObject.isAnimating)
        {
            meshRenderer.material = onMaterial;
            PushButton ();
            sisterButton.Deactivate ();
            isActive = true;
            PlayClickSound ();
        }
    }

    protected override void HandleCollision (Collider other)
    {
        // Ignores touches while either button of the pair is animating. Mute buttons respond only
        // while their sister is on, and Host_Activate buttons respond only on the master client.
        if (!meshObject.isAnimating && !sisterButton.meshObject.isAnimating
             && other.gameObject.layer == handsLayer)
        {
            if (buttonType == ButtonType.Host_Activate)
            {
                if (PhotonNetwork.IsMasterClient)
                {
                    onPressed.Invoke ();
                    Interact ();
                }
            }
            else if (buttonType == ButtonType.Mute)
            {
                if (sisterButton.isActive)
                {
                    onPressed.Invoke ();
                    Interact ();
                }
            }
            else
            {
                onPressed.Invoke ();
                Interact ();
            }
        }
    }

    /// <summary>
    /// Reads data[0], so the array needs at least one byte; only Id is set on the result.
    /// </summary>
    public static object Deserialize (byte[] data)
    {
        var result = new NANDButton ();

        result.Id = data[0];

        return result;
    }

    public static byte[] Serialize (object customType)
    {
        var c = (NANDButton)customType;

        return new byte[1] { c.Id };
    }
}
