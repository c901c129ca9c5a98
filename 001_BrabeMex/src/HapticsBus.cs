/*
 * Gives scene events simple calls that vibrate the local player's left, right or both controllers
 * through LocalPlayerManager. Every call looks up the player singleton afresh and returns quietly
 * when it or the hand it checks is missing. Duration and power come from the defaults unless the
 * method name says one is set, and every power is scaled by multiplierPower.
 */
using UnityEngine;

public class HapticsBus : MonoBehaviour
{
    /// <summary>
    /// Duration used by the methods that don't take one, except the single-hand SetPower calls.
    /// </summary>
    public float defaultDuration = 1f;
    public float defaultPower = 1f;

    /// <summary>
    /// Final amplitude is power times this, so power 0.8 with a multiplier of 0.5 sends 0.4.
    /// </summary>
    [Tooltip("When using a method that takes in power, this multiplier can further tweak that.")]
    /// <summary>
    /// Overall Haptic Controller. When a method includes 'SetPower', the power is overridden but the multiplier still takes effect.
    /// </summary>
    public float multiplierPower = 1f;

    public void PlayHapticsBoth()
    {
        if (!LocalPlayerManager.GetInstance || LocalPlayerManager.GetInstance.RightHand == null)
            return;

        // Both hands get the same duration and the default amplitude scaled by the multiplier.
        LocalPlayerManager.GetInstance.RightHand.Hand.PlayHapticVibration(defaultDuration, defaultPower * multiplierPower);
        LocalPlayerManager.GetInstance.LeftHand.Hand.PlayHapticVibration(defaultDuration, defaultPower * multiplierPower);
    }

    public void StopHapticsBoth()
    {
        if (!LocalPlayerManager.GetInstance || LocalPlayerManager.GetInstance.RightHand == null)
            return;

        // Stopping is done by sending a vibration of zero duration and zero amplitude to each
        // hand.
        LocalPlayerManager.GetInstance.RightHand.Hand.PlayHapticVibration(0f, 0f);
        LocalPlayerManager.GetInstance.LeftHand.Hand.PlayHapticVibration(0f, 0f);
    }

    public void PlayHapticsBoth_SetPower(float power)
    {
        if (!LocalPlayerManager.GetInstance || LocalPlayerManager.GetInstance.RightHand == null)
            return;

        LocalPlayerManager.GetInstance.RightHand.Hand.PlayHapticVibration(defaultDuration, power * multiplierPower);
        LocalPlayerManager.GetInstance.LeftHand.Hand.PlayHapticVibration(defaultDuration, power * multiplierPower);
    }

    /// <summary>
    /// The duration argument replaces defaultDuration for both hands; amplitude stays defaultPower
    /// times the multiplier.
    /// </summary>
    public void PlayHapticsBoth_SetDuration(float duration)
    {
        if (!LocalPlayerManager.GetInstance || LocalPlayerManager.GetInstance.RightHand == null)
            return;

        LocalPlayerManager.GetInstance.RightHand.Hand.PlayHapticVibration(duration, defaultPower * multiplierPower);
        LocalPlayerManager.GetInstance.LeftHand.Hand.PlayHapticVibration(duration, defaultPower * multiplierPower);
    }

    /// <summary>
    /// Duration is fixed at 1 regardless of defaultDuration, so only the power changes between
    /// calls; the right-hand version below works the same way.
    /// </summary>
    public void PlayHapticsL_SetPower(float power)
    {
        if (!LocalPlayerManager.GetInstance || LocalPlayerManager.GetInstance.LeftHand == null)
            return;

        // Controller seemingly never vibrates if power is too low. Doing 1 as a placeholder / "infinity" for now.
        LocalPlayerManager.GetInstance.LeftHand.Hand.PlayHapticVibration(1f, power * multiplierPower);
    }

    public void PlayHapticsR_SetPower(float power)
    {
        if (!LocalPlayerManager.GetInstance || LocalPlayerManager.GetInstance.RightHand == null)
            return;

        // Controller seemingly never vibrates if power is too low. Doing 1 as a placeholder / "infinity" for now.
        LocalPlayerManager.GetInstance.RightHand.Hand.PlayHapticVibration(1f, power * multiplierPower);
    }

    /// <summary>
    /// Takes the given duration with defaultPower scaled by the multiplier; the right-hand version
    /// below mirrors it.
    /// </summary>
    public void PlayHapticsL_SetDuration(float duration)
    {
        if (!LocalPlayerManager.GetInstance || LocalPlayerManager.GetInstance.LeftHand == null)
            return;

        LocalPlayerManager.GetInstance.LeftHand.Hand.PlayHapticVibration(duration, defaultPower * multiplierPower);
    }

    public void PlayHapticsR_SetDuration(float duration)
    {
        if (!LocalPlayerManager.GetInstance || LocalPlayerManager.GetInstance.RightHand == null)
            return;

        LocalPlayerManager.GetInstance.RightHand.Hand.PlayHapticVibration(duration, defaultPower * multiplierPower);
    }
}
