/*
 * Points the shared VR keyboard at a chosen input field, but only after this client owns the
 * PhotonView. A non-owner requests ownership every 0.05 s and switches the field once ownership is
 * granted.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class KeyboardFieldSwitch : MonoBehaviourPun
{
    public VRKeyboard.Utils.KeyboardManagerVersion2 keyboardManager;

    public void ChangeInputField(SELSABEXInputField field)
    {
        if (photonView.IsMine)
        {
            keyboardManager.editText = field;
            return;
        }

        StartCoroutine(CreateOwnership(field));
    }

    IEnumerator CreateOwnership(SELSABEXInputField field)
    {
        while (!photonView.IsMine)
        {
            photonView.RequestOwnership();
            yield return new WaitForSeconds(.05f);
        }

        keyboardManager.editText = field;
    }

}
