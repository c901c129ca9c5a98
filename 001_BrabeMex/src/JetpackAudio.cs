/*
 * Plays a random clip from soundClips when the movement hand's stick is off center and either axis
 * has moved more than 0.2 since the previous physics step. A new clip cuts off any clip already
 * playing.
 */
using UnityEngine;

public class JetpackAudio : MonoBehaviour
{
    [SerializeField]
    private AudioClip[] soundClips;
    [SerializeField]
    private AudioSource audioSource;
    private Vector2 playerInput;
    private float cachedVelocityX;
    private float cachedVelocityY;
    private float cachedVelocityZ;
    private float xVelocityDifference;
    private float yVelocityDifference;
    private float zVelocityDifference;

    private void FixedUpdate()
    {
        playerInput = LocalPlayerManager.GetInstance.MovementHand.ControllerLink.GetAxis2D(Autohand.Demo.Common2DAxis.primaryAxis);
        
        xVelocityDifference = playerInput.x - cachedVelocityX;
        yVelocityDifference = playerInput.y - cachedVelocityY;

        if (playerInput != Vector2.zero)
        {
            // Example: x going from 0.5 to 0.8 differs by 0.3 and plays a clip, while 0.5 to 0.6
            // does not.
            if(xVelocityDifference > 0.2f || xVelocityDifference < -0.2f || yVelocityDifference > 0.2f || yVelocityDifference < -0.2f)
            {
                audioSource.Stop();
                audioSource.PlayOneShot(GetRandomAudioClip());
            }
        }

        cachedVelocityX = playerInput.x;
        cachedVelocityY = playerInput.y;
    }

    private AudioClip GetRandomAudioClip()
    {
        // The integer upper bound is exclusive, so the index stays inside the array.
        int randomIndex = Random.Range(0, soundClips.Length);
        return soundClips[randomIndex];
    }
}
