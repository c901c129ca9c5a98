/*
 * Holds six particle systems set in the Inspector and exposes this component through a static
 * Instance assigned in Start, so the last instance to start wins.
 */
using Photon.Pun;
using UnityEngine;

public class CreatorSpaceVFX : MonoBehaviour
{
    public static CreatorSpaceVFX Instance { get; private set; } // Singleton pattern

    public ParticleSystem spawnEffect;
    public ParticleSystem deleteEffect;
    public ParticleSystem floorEffect;
    public ParticleSystem skyEffect;
    public ParticleSystem lockEffect;
    public ParticleSystem unlockEffect;
     
    private void Start()
    {
        Instance = this; // Singleton initialization
    }

}
