/*
 * Plays a haptic pulse on the player's left and/or right hand, scaled by two intensity factors
 * that are multiplied together and can be set from events.
 */
using UnityEngine;
using Autohand;

public class VibrationInstance : MonoBehaviour
{
    public bool affectsLeftHand = true;
    public bool affectsRightHand = true;

    public float vibrationIntensity = 0.5f;
    public float vibrationIntensity2 = 1.0f;

    public Hand leftHand;
    public Hand rightHand;

    public void SetVibration(float newVibration)
    {
        vibrationIntensity = newVibration;
    }

    public void SetVibration2(float newVibration)
    {
        vibrationIntensity2 = newVibration;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Overwrites any inspector-assigned hands with the AutoHandPlayer's hands.
        leftHand = AutoHandPlayer.Instance.handLeft;
        rightHand = AutoHandPlayer.Instance.handRight;
    }

    public void Vibrate()
    {
        // Example: 0.5 times 1.0 gives 0.5; a zero or negative product skips both hands.
        float intensity = vibrationIntensity * vibrationIntensity2;

        if (intensity <= 0)
            return;

        if (affectsLeftHand)
            leftHand.PlayHapticVibration(Time.deltaTime, intensity);

        if (affectsRightHand)
            rightHand.PlayHapticVibration(Time.deltaTime, intensity);
    }
}
