/*
 * Runs a networked sink faucet: grabbing the handle releases the hand at once and toggles the
 * water on each client present. Turning on enables the pourable fluid, starts both particle
 * systems and tilts the faucet 30 degrees; turning off reverses these steps and also empties the
 * fluid container's pour list. isMovingFaucet blocks toggles during the 0.5 s tilt, and Update
 * shows the splash only while the water is on and the pourable is not pouring.
 */
using System;
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Fluids;

public class ForensicsSink : MonoBehaviourPun, ILazyTelegram
{
    [Header("Particle Systems")]
    [SerializeField] private PourableFluid sinkPourable;

    [Header("Particle Systems")] 
    [SerializeField] private ParticleSystem waterParticleSystem;
    [SerializeField] private ParticleSystem waterSplashParticleSystem;

    [Header("Audio")] 
    [SerializeField] private AudioSource sinkOnAudioSource;
    [SerializeField] private AudioSource sinkOffAudioSource;

    private bool isTurnedOn;
    private bool waterSplashIsPlaying;
    private bool isMovingFaucet;

    private Grabbable grabComponent;

    /// <summary>
    /// Inspector buttons run TurnOn or TurnOff on the local client only, without the telegram or
    /// the isMovingFaucet check.
    /// </summary>
    [Button("Turn On")]
    private void TurnOnTest()
    {
        TurnOn();
    }
    
    [Button("Turn Off")]
    private void TurnOffTest()
    {
        TurnOff();
    }

    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();

        grabComponent.onGrab.AddListener(OnGrab);
        sinkPourable.enabled = false;
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        // Releasing at once means the handle is never held; a grab acts as a press.
        hand.Release();
        SwitchFaucetNetworked();
    }

    private void SwitchFaucetNetworked()
    {
        // RpcTarget.All is unbuffered, so clients that join later do not receive past switches.
        photonView.SendTelegram(nameof(SwitchFaucet), RpcTarget.All);
    }

    private void SwitchFaucet()
    {
        // A switch that arrives during the 0.5 s tilt is dropped, not queued.
        if (isMovingFaucet) return;

        if (!isTurnedOn)
        {
            TurnOn();
        }
        else
        {
            TurnOff();
        }
    }

    private void TurnOn()
    {
        isMovingFaucet = true;
        sinkPourable.enabled = true;
        waterParticleSystem.Play();
        waterSplashParticleSystem.Play();
        waterSplashIsPlaying = true;
        isTurnedOn = true;

        sinkOnAudioSource.Play();
        LeanTween.rotateAroundLocal(gameObject, Vector3.right, -30, 0.5f).setEase(LeanTweenType.easeInQuad);
        // EndFaucetMove fires at 0.5 s, the tween's length, and allows the next switch.
        LeanTween.delayedCall(0.5f, () =>
        {
            EndFaucetMove();
        });
    }

    private void TurnOff()
    {
        isMovingFaucet = true;
        sinkPourable.FluidContainer.EmptyPourList();
        sinkPourable.enabled = false;
        waterParticleSystem.Stop();
        waterSplashParticleSystem.Stop();
        waterSplashIsPlaying = false;

        sinkOnAudioSource.Stop();
        sinkOffAudioSource.Play();
        isTurnedOn = false;
        LeanTween.rotateAroundLocal(gameObject, Vector3.right, 30, 0.5f).setEase(LeanTweenType.easeInQuad);
        LeanTween.delayedCall(0.5f, () =>
        {
            EndFaucetMove();
        });
    }
    
    private void EndFaucetMove()
    {
        isMovingFaucet = false;
    }

    private void Update()
    {
        // The splash changes only on state changes: it plays while water runs and the pourable is
        // not pouring, and stops as soon as IsPouring turns true. waterSplashIsPlaying keeps Play
        // and Stop from repeating each frame.
        if (!sinkPourable.IsPouring)
        {
            if (isTurnedOn)
            {
                if (!waterSplashIsPlaying)
                {
                    waterSplashIsPlaying = true;
                    waterSplashParticleSystem.Play();
                }
            }
        }
        else
        {
            if (waterSplashIsPlaying)
            {
                waterSplashParticleSystem.Stop();
                waterSplashIsPlaying = false;
            }
        }
    }

    public void LazyRegister()
    {
        Telegram.Register("SwitchFaucet", photonView, new Action(SwitchFaucet));
    }
}
