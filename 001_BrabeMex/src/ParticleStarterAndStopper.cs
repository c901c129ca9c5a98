/*
 * Controls one serialized particle system: the abrupt methods play, pause or stop it outright,
 * while the casual methods only change the start lifetime multiplier through the main module
 * cached in Start, which must run first.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ParticleStarterAndStopper : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem _particleSystem;
    [SerializeField]
    private float casualStartSpeed;
    private ParticleSystem.MainModule _mainModule;

    private void Start()
    {
        _mainModule = _particleSystem.main;
    }
    
    public void AbruptStart()
    {
        _particleSystem.Play();
    }

    public void AbrubtFreeze()
    {
        _particleSystem.Pause();
    }

    public void AbrubtEnd()
    {
        _particleSystem.Stop();
    }

    public void CasualStart()
    {
        _mainModule.startLifetimeMultiplier = casualStartSpeed;
    }

    public void CasualEnd()
    {
        _mainModule.startLifetimeMultiplier = 0;
    }
}
