/*
 * Plays haptic vibration on the local player's hands at a given strength for one frame's length.
 * The instance method uses this component's hand choice, and the static method takes the hands as
 * arguments. Both hands are fetched once from LocalPlayerManager and cached in static fields that
 * every instance shares.
 */
using UnityEngine;
using Autohand;

public class SetVibration : MonoBehaviour
{
    static Hand playerLeftHand;
    static Hand playerRightHand;

    private static Hand PlayerRightHand
    {
        get
        {
            if (playerRightHand == null)
            {
                playerRightHand = LocalPlayerManager.GetInstance.RightHand.Hand;
            }

            return playerRightHand;
        }
    }

    private static Hand PlayerLeftHand
    {
        get
        {
            if (playerLeftHand == null)
            {
                playerLeftHand = LocalPlayerManager.GetInstance.LeftHand.Hand;
            }

            return playerLeftHand;
        }
    }

    [SerializeField]
    private bool affectsLeftHand = true;

    [SerializeField]
    private bool affectsRightHand = true;

    public void Vibrate(float val)
    {
        if (affectsLeftHand)
        {
            // The duration is the last frame's deltaTime, so a steady vibration needs a call every
            // frame.
            PlayerLeftHand.PlayHapticVibration(Time.deltaTime, val);
        }

        if (affectsRightHand)
        {
            PlayerRightHand.PlayHapticVibration(Time.deltaTime, val);
        }

    }

    public static void Vibrate(float val, bool _affectsLeftHand, bool _affectsRightHand)
    {
        if (_affectsLeftHand)
        {
            PlayerLeftHand.PlayHapticVibration(Time.deltaTime, val);
        }

        if (_affectsRightHand)
        {
            PlayerRightHand.PlayHapticVibration(Time.deltaTime, val);
        }

    }

}
