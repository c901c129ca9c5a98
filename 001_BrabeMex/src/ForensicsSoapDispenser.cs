/*
 * Plays a soap sound and particle effect when the local player's hand enters the dispenser's
 * trigger. The entering collider's parent Hand is compared with the local player's two hands,
 * which the accessors cache on first use, and isColliding records that the dispenser has fired.
 */
using UnityEngine;
using Autohand;

public class ForensicsSoapDispenser : MonoBehaviour
{
    [Header("Audio")]
    [SerializeField]
    private AudioSource audioSource;

    [Header("Particle")]
    [SerializeField]
    private ParticleSystem soapParticle;

    [Header("Trigger")]
    [SerializeField]
    private TriggerDelegateObject handTrigger;

    private Hand playerRightHand;
    private Hand playerLeftHand;

    /// <summary>
    /// Looked up from LocalPlayerManager on first read and cached once it is found.
    /// </summary>
    private Hand PlayerRightHand
    {
        get
        {
            if (playerRightHand != null)
            {
                return playerRightHand;
            }
            else
            {
                playerRightHand = LocalPlayerManager.GetInstance.RightHand.Hand;
                return playerRightHand;
            }
        }
    }

    private Hand PlayerLeftHand
    {
        get
        {
            if (playerLeftHand != null)
            {
                return playerLeftHand;
            }
            else
            {
                playerLeftHand = LocalPlayerManager.GetInstance.LeftHand.Hand;
                return playerLeftHand;
            }
        }
    }

    private bool isColliding;

    private void Start()
    {
        handTrigger.OnTriggerEnterEvent += OnHandEnter;
        handTrigger.OnTriggerEnterEvent += OnHandExit;
    }

    private void OnHandEnter(Collider other)
    {
        Hand hand = other.GetComponentInParent<Hand>();
        if (!isColliding && hand == PlayerRightHand || hand == PlayerLeftHand)
        {
            // The sound restarts only when it is not already playing, while the particle system is
            // told to play on every accepted entry.
            if (!audioSource.isPlaying)
            {
                audioSource.Play();
            }

            soapParticle.Play();
            isColliding = true;
        }
    }

    private void OnHandExit(Collider other)
    {
        Hand hand = other.GetComponentInParent<Hand>();
        if (isColliding && hand == PlayerRightHand || hand == PlayerLeftHand)
        {
            isColliding = false;
        }
    }
}
