/*
 * Hover effect for pen drawings whose Erase network-destroys the assigned PhotonView, and does
 * nothing when none is set.
 */
using UnityEngine;
using Autohand;
using CreatorSpace;
using UnityEngine.Serialization;
using Photon.Pun;
using GracesGames;
using Paroxe.PdfRenderer;
using Photon.Realtime;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using SELSABEXGenericHoverEffect = VXRLGenericHoverEffect;

public class NonCSBubbleForPen : SELSABEXGenericHoverEffect
{
    public PhotonView pView;

    public void Erase()
    {
        if (pView)
            PhotonNetwork.Destroy(pView);
    }
}
